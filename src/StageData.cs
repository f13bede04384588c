/// <summary>
/// 選択できる戦闘ステージひとつ.
/// </summary>
[System.Serializable]
public class StageData
{
	/// <summary>
	/// 「ランダム」を表す疑似ステージ.
	/// </summary>
	public static readonly StageData Random = new StageData { sceneName = "Random", stageSpriteName = "Stage Random" };

	public string sceneName;
	public string stageSpriteName;
}
