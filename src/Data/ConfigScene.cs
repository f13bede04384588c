/*
 * Builds the config menu scene: a player name input, three volume sliders and four toggles, each
 * wired by method name to ConfigMenu.
 */
using UnityEngine;

/// <summary>
/// 設定画面: プレイヤー名, 音量, 表示と操作の設定.
/// </summary>
public static class ConfigScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<ConfigMenu>(root, "Config Menu");
		var go = menu.gameObject;
		menu.playerName = UI.Input(go, "Player Name");
		// The lambda reads playerName.value each time it is invoked, so a later call sees the
		// current text.
		menu.playerName.onSubmit.Add(UI.Call(menu, "SubmitPlayerName", (System.Func<object>)(() => menu.playerName.value)));
		menu.volumeMaster = UI.Slider(go, "Master Volume", menu, "ChangeVolumeMaster");
		menu.volumeBGM = UI.Slider(go, "BGM Volume", menu, "ChangeVolumeBGM");
		menu.volumeSE = UI.Slider(go, "SE Volume", menu, "ChangeVolumeSE");
		menu.checkBirdview = UI.Toggle(go, "Birdview", "開始時に俯瞰表示", menu, "ChangeBirdview");
		menu.checkMinimap = UI.Toggle(go, "Minimap", "ミニマップを常に表示", menu, "ChangeMinimap");
		menu.checkZoom = UI.Toggle(go, "Zoom", "カメラのズームなし", menu, "ChangeZoom");
		menu.checkAutoPause = UI.Toggle(go, "Auto Pause", "非アクティブ時にポーズ", menu, "ChangeAutoPause");
		UI.Button(go, "Decide", "決定", menu, "Decide");
		UI.Button(go, "Back", "戻る", menu, "Back");
	}
}
