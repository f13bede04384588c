/*
 * Factory helpers for scene builders. Child makes a named GameObject, Add puts a component on a
 * new child, and the widget helpers build on those two; buttons and toggles also get a child label
 * named Label. Event hookups are NGUI EventDelegates that look up the target method by name, and
 * every hookup is skipped when the target is null.
 */
using System;
using UnityEngine;

/// <summary>
/// シーンビルダー用: NGUI のウィジェットを作る小物.
/// </summary>
public static class UI
{
	public static GameObject Child(GameObject parent, string name, bool active = true)
	{
		var go = new GameObject(name);
		// A null parent leaves the object at the scene's top level; false keeps its local
		// position, rotation and scale.
		if (parent) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	public static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	public static UILabel Label(GameObject parent, string name, string text = "")
	{
		var label = Add<UILabel>(parent, name);
		label.text = text;
		return label;
	}

	/// <summary>
	/// target の公開メソッド method を引数 args で呼ぶボタン (インスペクタで結んだ onClick の代わり).
	/// </summary>
	public static UIButton Button(GameObject parent, string name, string text, MonoBehaviour target, string method, params object[] args)
	{
		var button = Add<UIButton>(parent, name);
		Label(button.gameObject, "Label", text);
		if (target) button.onClick.Add(Call(target, method, args));
		return button;
	}

	public static EventDelegate Call(MonoBehaviour target, string method, params object[] args)
	{
		// No arguments gives null parameters and not an empty array.
		return new EventDelegate(target, method) { parameters = args.Length > 0 ? args : null };
	}

	/// <summary>
	/// With a null target, no submit handler is added.
	/// </summary>
	public static UIInput Input(GameObject parent, string name, MonoBehaviour target = null, string onSubmit = null, params object[] args)
	{
		var input = Add<UIInput>(parent, name);
		if (target) input.onSubmit.Add(Call(target, onSubmit, args));
		return input;
	}

	public static UIToggle Toggle(GameObject parent, string name, string text, MonoBehaviour target, string onChange)
	{
		var toggle = Add<UIToggle>(parent, name);
		Label(toggle.gameObject, "Label", text);
		// The argument is a delegate that reads toggle.value when it is invoked, not the value at
		// setup.
		if (target) toggle.onChange.Add(Call(target, onChange, (Func<object>)(() => toggle.value)));
		return toggle;
	}

	public static UISlider Slider(GameObject parent, string name, MonoBehaviour target, string onChange)
	{
		var slider = Add<UISlider>(parent, name);
		// Same pattern as Toggle: the argument reads slider.value at call time.
		if (target) slider.onChange.Add(Call(target, onChange, (Func<object>)(() => slider.value)));
		return slider;
	}

	public static UISprite Sprite(GameObject parent, string name, string spriteName = "")
	{
		var sprite = Add<UISprite>(parent, name);
		sprite.spriteName = spriteName;
		return sprite;
	}

	public static UITexture Texture(GameObject parent, string name)
	{
		return Add<UITexture>(parent, name);
	}
}
