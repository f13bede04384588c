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
		onLoaded(UnityEngine.Object.Instantiate((GameObject)request.asset));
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
