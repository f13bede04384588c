/*
 * Fills the empty public fields of a component with placeholder objects through reflection, so a
 * scene built in code gets the references that editor wiring would supply. Fill walks the
 * component's fields and skips any that are already set or that no type in this assembly declares.
 * It picks a count from sizes and asks Make for each object. Make returns a shared asset, a new
 * child, or a component of this assembly's own types. For those own types it reuses one found up
 * the parent chain, or it creates a new one and fills it recursively with the same sizes table.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// インスペクタで結んでいた参照の代わり: スクリプトの空の欄ごとに、その型の白紙の子オブジェクト
/// (欄の名前) を作って結ぶ. 配列は既定で 2 つ (チームごと), sizes で欄ごとに数を変える (0 なら空のまま).
/// 音は無音、絵は白紙. ゲームのスクリプトの子はその欄も埋め、親にある部品 (EndGameCutin.hud など) はそれを指す.
/// </summary>
public static class Inspector
{
	public static T Fill<T>(T target, GameObject under, params (string field, int size)[] sizes) where T : Component
	{
		// A null under makes the target's own GameObject the parent of every child created here.
		under = under ?? target.gameObject;
		foreach (var f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			var t = f.FieldType;
			var e = t.IsArray ? t.GetElementType() : t;
			// Fields inherited from engine or library types, and fields whose type or element type
			// is not a UnityEngine.Object, are never touched.
			if (f.DeclaringType.Assembly != typeof(Inspector).Assembly || !typeof(UnityEngine.Object).IsAssignableFrom(e)) continue;
			var value = f.GetValue(target);
			// A single field counts as set only when Unity's object test passes, so a destroyed
			// reference is refilled; an array counts as set when it is non-null with at least one
			// element.
			if (t.IsArray ? value != null && ((Array)value).Length > 0 : (UnityEngine.Object)value) continue;
			// The first sizes entry whose name matches wins, and the name is matched at every
			// depth of recursion. For example, ("skillIcon", 9) gives 9 elements; an unlisted
			// array gets 2 and a single field gets 1.
			int n = sizes.Where(s => s.field == f.Name).Select(s => s.size).DefaultIfEmpty(t.IsArray ? 2 : 1).First();
			// A size of 0 leaves the field as it was, either null or an empty array.
			if (n == 0) continue;
			if (!t.IsArray)
			{
				f.SetValue(target, Make(under, e, f.Name, sizes));
				continue;
			}
			var array = Array.CreateInstance(e, n);
			// Elements are named by the field name plus the index, so partyFrame1 yields
			// partyFrame10 and partyFrame11.
			for (int i = 0; i < n; i++) array.SetValue(Make(under, e, f.Name + i, sizes), i);
			f.SetValue(target, array);
		}
		return target;
	}

	public static T Fill<T>(T target, params (string field, int size)[] sizes) where T : Component
	{
		return Fill(target, null, sizes);
	}

	static UnityEngine.Object Make(GameObject parent, Type type, string name, (string, int)[] sizes)
	{
		if (type == typeof(AudioClip)) return Assets.Sound(name);
		// The test is against Texture2D, so a field typed as a base of Texture2D, such as Texture,
		// also gets a blank.
		if (type.IsAssignableFrom(typeof(Texture2D))) return Assets.Blank(name);
		if (type == typeof(Material)) return Assets.Get(name, () => new Material());
		if (type == typeof(GameObject)) return UI.Child(parent, name);
		// Any other non-component type returns null, which leaves that field empty.
		if (!typeof(Component).IsAssignableFrom(type)) return null;
		bool own = type.Assembly == typeof(Inspector).Assembly;
		// The walk starts at parent itself and goes up to the root. A field of an own type that an
		// enclosing object already has is pointed at that object, and that also stops the
		// recursion for such a field.
		for (var t = parent.transform; own && t; t = t.parent)
			if (t.gameObject.GetComponents(type).Length > 0) return t.gameObject.GetComponents(type)[0];
		// A field typed as one of these base types gets the concrete type named here added in its
		// place.
		if (type == typeof(Renderer)) type = typeof(MeshRenderer);
		if (type == typeof(UITweener)) type = typeof(TweenAlpha);
		var go = UI.Child(parent, name);
		var c = go.AddComponent(type);
		// Unity のパーティクルはいつも描画部品と組
		if (c is ParticleSystem) go.AddComponent<ParticleSystemRenderer>();
		// No parent is passed on, so the new component's fields get children under its own
		// GameObject.
		if (own) Fill(c, sizes);
		return c;
	}
}
