/*
 * Builds the pieces every scene shares: a tagged main camera, a UIRoot with a UICamera, and a
 * SoundManager holding the scene's default BGM and fixed UI sounds. It also builds the SystemMenu
 * with its dialog, notifications and pause panel. MenuScene chains these for menu screens, and the
 * mixer group and snapshots come from the Assets cache.
 */
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// どのシーンにもあるもの: カメラ, UIRoot, SystemMenu (ダイアログ, 通知, ポーズ), シーンの既定 BGM.
/// </summary>
public static class Common
{
	/// <summary>
	/// メニュー画面の土台を作り、UIRoot を返す.
	/// </summary>
	public static GameObject MenuScene(string bgmName)
	{
		Camera();
		var root = UI.Add<UIRoot>(null, "UI Root").gameObject;
		UI.Add<UICamera>(root, "Camera");
		SceneBGM(bgmName);
		SystemMenu(root);
		return root;
	}

	public static Camera Camera()
	{
		var camera = UI.Add<Camera>(null, "Main Camera");
		camera.gameObject.tag = "MainCamera";
		return camera;
	}

	/// <summary>
	/// このシーンの既定 BGM を持つ SoundManager (既存の SoundManager に渡される).
	/// </summary>
	public static void SceneBGM(string bgmName)
	{
		var sound = UI.Add<SoundManager>(null, "Sound Manager");
		sound.decideSE = Assets.Sound("se_decide", 0.3f);
		sound.cancelSE = Assets.Sound("se_cancel", 0.3f);
		sound.selectSE = Assets.Sound("se_select", 0.3f);
		sound.noticeSE = Assets.Sound("se_notice", 0.5f);
		sound.seMixerGroup = Assets.Get("Mixer SE", () => new AudioMixerGroup());
		// A null name leaves defaultBGM untouched. Otherwise the default BGM is a silent
		// 120-second clip cached under that name.
		if (bgmName != null) sound.defaultBGM = Assets.Sound(bgmName, 120f);
	}

	/// <summary>
	/// ボタンの文字のラベル (非アクティブでも取れる).
	/// </summary>
	public static UILabel LabelOf(UIButton button)
	{
		// The label is expected as child 0 of the button. GetChild ignores active state, so hidden
		// buttons work too.
		return button.transform.GetChild(0).GetComponent<UILabel>();
	}

	public static SystemMenu SystemMenu(GameObject uiRoot)
	{
		var menu = UI.Add<SystemMenu>(uiRoot, "System Menu");
		var go = menu.gameObject;
		menu.mask = UI.Sprite(go, "Mask").gameObject;
		menu.mask.SetActive(false);

		menu.dialog = UI.Child(go, "Dialog", false);
		menu.dialogTitle = UI.Label(menu.dialog, "Title");
		menu.dialogContent = UI.Label(menu.dialog, "Content");
		menu.dialogButton = UI.Button(menu.dialog, "OK", "ＯＫ", null, null);
		menu.dialogButtonLabel = LabelOf(menu.dialogButton);
		menu.yesButton = UI.Button(menu.dialog, "Yes", "", null, null);
		menu.yesButtonLabel = LabelOf(menu.yesButton);
		menu.noButton = UI.Button(menu.dialog, "No", "", null, null);
		menu.noButtonLabel = LabelOf(menu.noButton);
		// All three dialog buttons start hidden. OK has its label, while Yes and No start with
		// empty labels.
		foreach (var b in new[] { menu.dialogButton, menu.yesButton, menu.noButton })
			b.gameObject.SetActive(false);

		menu.notificationRoot = UI.Child(go, "Notifications");
		// One notification prefab is shared by every scene through the cache.
		menu.notificationPrefab = Assets.Prefab("Notification", p =>
		{
			var note = p.AddComponent<SystemNotification>();
			note.line = UI.Sprite(p, "Line");
			note.label = UI.Label(p, "Label");
		});

		menu.pause = UI.Child(go, "Pause", false);
		UI.Label(menu.pause, "Title", "ポーズ");
		UI.Button(menu.pause, "Resume", "戦闘に戻る", menu, "ResumeBattle");
		UI.Button(menu.pause, "Abort", "戦闘をやめる", menu, "AbortBattle");
		UI.Button(menu.pause, "Quit", "ゲームを終了", menu, "QuitGame");
		menu.pauseSE = Assets.Sound("se_pause", 0.3f);
		menu.unpauseSE = Assets.Sound("se_unpause", 0.3f);
		// The snapshots are cached by name, so every scene's menu holds the same two objects.
		menu.snapDefault = Assets.Get("Snapshot Default", () => new AudioMixerSnapshot());
		menu.snapPaused = Assets.Get("Snapshot Paused", () => new AudioMixerSnapshot());
		return menu;
	}
}
