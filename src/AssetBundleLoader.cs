using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// キャラクターのプレハブを AssetBundle から読み込む.
/// 読み込んだプレハブは読み込んだ側のもの (不要になったら破棄する).
/// </summary>
public static class AssetBundleLoader
{
	static bool commonLoaded;
	// 読み込んだ複製の置き場: 動かさず、シーンをまたいで残す (Matching で読んで戦闘で使う)
	static GameObject loaded;

	/// <summary>
	/// キャラクター間で共有する共通 AssetBundle (フォント) を読み込む.
	/// </summary>
	public static void LoadCommon()
	{
		commonLoaded = true;
	}

	public static IEnumerator Load(string assetName, Action<GameObject> onLoaded)
	{
		if (!commonLoaded) LoadCommon();
		var request = Resources.LoadAsync<GameObject>(assetName);
		yield return request;
		if (!request.asset)
		{
			Debug.LogError("AssetBundle not found: " + assetName);
			yield break;
		}
		if (!loaded)
		{
			loaded = new GameObject("AssetBundles");
			loaded.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(loaded);
		}
		var copy = UnityEngine.Object.Instantiate((GameObject)request.asset);
		copy.transform.SetParent(loaded.transform, false);
		onLoaded(copy);
	}

	/// <summary>
	/// 共通 AssetBundle を含めてすべてアンロードする.
	/// </summary>
	public static void UnloadAll()
	{
		commonLoaded = false;
		Resources.UnloadUnusedAssets();
	}
}
