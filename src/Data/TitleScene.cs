/*
 * Builds the title screen: the title menu with battle data and a version label, and buttons wired
 * to menu methods by name. The menu keeps references to the challenge, network, party and Onmyo
 * buttons, while scenario, config and quit are only wired.
 */
using UnityEngine;

/// <summary>
/// タイトル画面.
/// </summary>
public static class TitleScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_title");
		var menu = UI.Add<TitleMenu>(root, "Title Menu");
		var go = menu.gameObject;
		menu.battleData = BattleDataAsset.Get();
		menu.version = UI.Label(go, "Version");
		UI.Button(go, "Scenario", "シナリオ", menu, "GotoScenario");
		menu.challengeButton = UI.Button(go, "Challenge", "チャレンジ", menu, "GotoChallengeMode");
		menu.networkButton = UI.Button(go, "Network", "通信対戦", menu, "GotoNetwork");
		menu.partyButton = UI.Button(go, "Party", "パーティ編成", menu, "OpenParty");
		menu.onmyoButton = UI.Button(go, "Onmyo", "陰陽玉", menu, "OpenOnmyo");
		UI.Button(go, "Config", "設定", menu, "OpenConfig");
		UI.Button(go, "Quit", "終了", menu, "QuitGame");
	}
}
