/*
 * Builds the room screen: the room menu with battle and stage data, the party button, two grouped
 * team-order toggles, the player row prefab with declare, ping and kick parts, the start button
 * and its sound, and a back button. It ends by adding ChallengeScene's stage selector under the
 * same menu object.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 部屋: 参加者の一覧 (出陣表明, 回線, 蹴り出し), ステージ選択, 遭遇開始.
/// </summary>
public static class RoomScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<RoomMenu>(root, "Room Menu");
		var go = menu.gameObject;
		menu.battleData = BattleDataAsset.Get();
		menu.stageDB = StageDBAsset.Get();
		menu.roomName = UI.Label(go, "Room Name");
		menu.partyBuildButton = UI.Button(go, "Party", "パーティ編成", menu, "PartyBuild");
		menu.teamOrderSelector = new[] { "Random Team", "Team Order" }.Select((name, i) =>
		{
			var toggle = UI.Add<UIToggle>(go, name);
			// Group 1 makes the two toggles exclusive, and Team Order (i == 1) starts on.
			toggle.group = 1;
			toggle.value = i == 1;
			UI.Label(toggle.gameObject, "Label", i == 0 ? "ランダム" : "参加順");
			// ランダムのトグルの値がそのまま選択 (参加順を選ぶとランダムが外れる)
			if (i == 0) toggle.onChange.Add(UI.Call(menu, "CheckRandomTeam", toggle));
			return toggle;
		}).ToArray();
		// NGUI のトグルは開始時に状態を伝える: 部屋に入るたび表示どおり参加順から
		NetworkManager.RandomTeam(false);
		menu.listItemContainer = UI.Child(go, "Players");
		menu.listItemPrefab = Assets.Prefab("Room Player", p =>
		{
			var item = p.AddComponent<RoomListItem>();
			item.teamName = UI.Label(p, "Team Name");
			item.playerCheckBox = UI.Child(p, "Check Box");
			// The Declare button sits inside the Check Box, while the Declared mark is a separate
			// label on the row.
			item.playerCheckButton = UI.Button(item.playerCheckBox, "Declare", "出陣", item, "RequestBattle");
			item.playerCheckMark = UI.Label(p, "Declared", "出陣").gameObject;
			item.colorOverlay = UI.Texture(p, "Team Color");
			item.netStat = new[] { UI.Sprite(p, "Ping 1"), UI.Sprite(p, "Ping 2"), UI.Sprite(p, "Ping 3") };
			item.netStatUnknown = UI.Label(p, "Ping Unknown", "回線不明").gameObject;
			item.kickButton = UI.Button(p, "Kick", "追い出す", item, "KickPlayer");
			item.kickSE = Assets.Sound("se_kick", 0.5f);
		});
		menu.startButton = UI.Button(go, "Start", "遭遇開始", menu, "StartBattle");
		menu.startButtonLabel = UI.Sprite(menu.startButton.gameObject, "Label Sprite");
		menu.startBattleSE = Assets.Sound("se_start_battle", 1f);
		UI.Button(go, "Back", "戻る", menu, "Back");

		// The stage selector shares this menu's battle data and stage database.
		ChallengeScene.StageSelect(go, menu.battleData, menu.stageDB);
	}
}
