/*
 * A name-keyed cache builds each asset once through a caller's builder and rebuilds it when Unity
 * reports it destroyed. Prefabs are parented under one inactive holder that is kept across scene
 * loads, and every typed helper routes through Get.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// エディタが持っていたアセット: ScriptableObject とプレハブ.
/// プレハブは非アクティブな入れ物の下に置くので、複製されるまで動かない.
/// </summary>
public static class Assets
{
	static GameObject holder;
	static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

	/// <summary>
	/// name の資産がまだなければ build で作る. 破棄されていたら作り直す.
	/// </summary>
	public static T Get<T>(string name, Func<T> build) where T : UnityEngine.Object
	{
		UnityEngine.Object asset;
		// The !asset test is Unity's destroyed-object check, so a cached entry that was destroyed
		// is built again under the same name.
		if (!cache.TryGetValue(name, out asset) || !asset)
		{
			asset = build();
			asset.name = name;
			cache[name] = asset;
		}
		// The cast throws if a name was first cached with a different type.
		return (T)asset;
	}

	/// <summary>
	/// プレハブの入れ物に新しいルートを作る.
	/// </summary>
	public static GameObject NewPrefab(string name)
	{
		if (!holder)
		{
			holder = new GameObject("Prefabs");
			holder.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(holder);
		}
		var go = new GameObject(name);
		go.transform.SetParent(holder.transform, false);
		return go;
	}

	public static GameObject Prefab(string name, Action<GameObject> build)
	{
		return Get(name, () =>
		{
			var go = NewPrefab(name);
			build(go);
			return go;
		});
	}

	public static T Asset<T>(string name, Action<T> fill) where T : ScriptableObject, new()
	{
		return Get(name, () =>
		{
			var asset = ScriptableObject.CreateInstance<T>();
			fill(asset);
			return asset;
		});
	}

	/// <summary>
	/// 絵のない白紙のテクスチャ.
	/// </summary>
	public static Texture2D Blank(string name, int width = 64, int height = 64)
	{
		return Get(name, () => new Texture2D(width, height));
	}

	/// <summary>
	/// 音のないクリップ.
	/// </summary>
	public static AudioClip Sound(string name, float length = 1f)
	{
		return Get(name, () => new AudioClip(name, length));
	}
}
