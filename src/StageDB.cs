/*
 * Holds the stage list as an asset and moves between scenes, remembering the scene it left.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// ステージの一覧と、直前のシーンを覚えておくシーン移動.
/// </summary>
public class StageDB : ScriptableObject
{
	public StageData[] db;

	public StageData this[string sceneName]
	{
		// Null when no stage has that scene name.
		get { return db.FirstOrDefault(s => s.sceneName == sceneName); }
	}

	/// <summary>
	/// 選択可能なステージからランダムにひとつ.
	/// </summary>
	public StageData GetRandomStageData()
	{
		var stages = db.Where(s => s != StageData.Random && s.sceneName != StageData.Random.sceneName
			&& SaveData.IsStageSelectable(s.sceneName)).ToArray();
		// With no selectable stage the array is empty, and indexing it throws.
		return stages[Random.Range(0, stages.Length)];
	}

	/// <summary>
	/// ひとつ前のシーン名. 起動直後は最初のシーン (Logo).
	/// </summary>
	public static string previousSceneName { get; private set; } = "Logo";

	public static void GotoScene(string sceneName)
	{
		// Recorded before loading, so calling GotoPreviousScene twice bounces between the same two
		// scenes.
		previousSceneName = SceneManager.GetActiveScene().name;
		SceneManager.LoadScene(sceneName);
	}

	public static void GotoPreviousScene()
	{
		GotoScene(previousSceneName);
	}
}
