/*
 * Builds the EventManager prefab with the shared data and sounds, plus a nested cut-in prefab
 * built by CutIn. Its fade tweens are prepared disabled, with a fixed 0.3-second timing.
 */
using UnityEngine;

/// <summary>
/// ScenarioMenu が生成する EventManager のプレハブと、イベントを見せる EventCutIn のプレハブ.
/// </summary>
public static class EventManagerPrefab
{
	public static GameObject Get()
	{
		return Assets.Prefab("Event Manager", go =>
		{
			var manager = go.AddComponent<EventManager>();
			manager.battleData = BattleDataAsset.Get();
			manager.eventDB = EventDBAsset.Get();
			manager.onmyoDB = OnmyoDBAsset.Get();
			// The cut-in is its own cached prefab, and the manager keeps only its EventCutIn
			// component.
			manager.eventCutIn = Assets.Prefab("Event Cut-in", CutIn).GetComponent<EventCutIn>();
			manager.goodSE = Assets.Sound("se_event_good", 0.5f);
			manager.badSE = Assets.Sound("se_event_bad", 0.5f);
			manager.unlockSE = Assets.Sound("se_unlock", 0.5f);
		});
	}

	// 会話の窓: クリックで次の行へ、スキップで最後まで
	static void CutIn(GameObject go)
	{
		go.AddComponent<UIPanel>();
		var cutIn = go.AddComponent<EventCutIn>();
		cutIn.masterTween = Fade(go, 1f, 0f);
		cutIn.eventNo = UI.Sprite(go, "Event No");
		cutIn.eventNoTween = Fade(cutIn.eventNo.gameObject, 0f, 1f);
		cutIn.title = UI.Sprite(go, "Title").gameObject;
		cutIn.charNameLabel = UI.Label(cutIn.title, "Speaker");
		var window = UI.Sprite(go, "Talk Window");
		cutIn.window = window.gameObject;
		cutIn.windowTween = Fade(cutIn.window, 0f, 1f);
		// A click anywhere on the window calls SkipCurrent, the same as the Next button.
		cutIn.window.AddComponent<UIButton>().onClick.Add(UI.Call(cutIn, "SkipCurrent"));
		cutIn.content = UI.Label(cutIn.window, "Text");
		cutIn.next = UI.Button(cutIn.window, "Next", "▼", cutIn, "SkipCurrent").gameObject;
		cutIn.skip = UI.Button(go, "Skip", "スキップ", cutIn, "SkipAll").gameObject;
	}

	static TweenAlpha Fade(GameObject go, float from, float to)
	{
		var tween = go.AddComponent<TweenAlpha>();
		tween.from = from;
		tween.to = to;
		tween.duration = 0.3f;
		// Created disabled, so nothing fades until the tween is enabled; for example, the master
		// tween runs from alpha 1 to 0.
		tween.enabled = false;
		return tween;
	}
}
