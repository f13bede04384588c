/*
 * Builds the lobby scene. It first makes sure a network manager exists, then creates the lobby
 * menu under a common menu root and wires its sounds, list controls, room-row prefab and two
 * hidden dialogs. Buttons reach the menu's methods by name through UI.Button, so renaming a
 * LobbyMenu method breaks the link without any compile error.
 */
using UnityEngine;

/// <summary>
/// ロビー: マスターサーバーの部屋一覧, 部屋を作る設定, パスワード入力.
/// </summary>
public static class LobbyScene
{
	public static void Build()
	{
		// Runs before the menu is created and reuses any NetworkManager already in the scene.
		NetworkManagerPrefab.Place();
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<LobbyMenu>(root, "Lobby Menu");
		var go = menu.gameObject;
		menu.battleData = BattleDataAsset.Get();
		menu.hoverSE = Assets.Sound("se_select", 0.3f);
		menu.newHostSE = Assets.Sound("se_new_host", 0.5f);
		menu.connectingSE = Assets.Sound("se_connecting", 0.3f);
		menu.connectSE = Assets.Sound("se_connect", 0.5f);
		menu.disconnectSE = Assets.Sound("se_disconnect", 0.5f);
		menu.refreshButton = UI.Button(go, "Refresh", "更新", menu, "RefreshList");
		// The toggle gets its label and its AutoRefreshList hookup by hand here, not through
		// UI.Toggle, so no value argument is passed.
		menu.autoRefreshButton = UI.Add<UIToggle>(go, "Auto Refresh");
		UI.Label(menu.autoRefreshButton.gameObject, "Label", "自動更新");
		menu.autoRefreshButton.onChange.Add(UI.Call(menu, "AutoRefreshList"));
		// These buttons get a null target, so UI.Button adds no click handler. The listed order is
		// the order of the menu.sortButtons array.
		menu.sortButtons = new[] {
			UI.Button(go, "Sort Lock", "鍵", null, null),
			UI.Button(go, "Sort Ping", "回線", null, null),
			UI.Button(go, "Sort Name", "部屋名", null, null),
			UI.Button(go, "Sort Players", "人数", null, null),
		};
		menu.scrollView = UI.Add<UIScrollView>(go, "Room List");
		menu.listItemFrame = UI.Child(go, "Hover Frame", false);
		// The callback runs when Assets.Prefab builds the prefab and lays out every child of a
		// room row. The row's Connect button also gets a null target, so it has no click handler
		// from here.
		menu.listItemPrefab = Assets.Prefab("Lobby Room", p =>
		{
			var item = p.AddComponent<LobbyListItem>();
			item.eventTrigger = p.AddComponent<UIEventTrigger>();
			item.locked = UI.Label(p, "Lock", "鍵付き").gameObject;
			item.roomName = UI.Label(p, "Room Name");
			item.roomConn = UI.Label(p, "Players");
			item.netStat = new[] { UI.Sprite(p, "Ping 1"), UI.Sprite(p, "Ping 2"), UI.Sprite(p, "Ping 3") };
			item.netStatUnknown = UI.Label(p, "Ping Unknown", "回線不明").gameObject;
			item.connectButton = UI.Button(p, "Connect", "接続", null, null);
			item.connectButtonLabel = UI.Sprite(item.connectButton.gameObject, "Label Sprite");
			item.eventTriggerButton = item.connectButton.gameObject.AddComponent<UIEventTrigger>();
		});
		UI.Button(go, "Create", "部屋を作る", menu, "CreateServer");
		UI.Button(go, "Back", "戻る", menu, "Back");

		// The mask starts inactive and both dialogs are inactive children of it. Showing either
		// dialog therefore needs the mask and the dialog itself active.
		menu.mask = UI.Child(go, "Input Mask", false);
		menu.password = UI.Child(menu.mask, "Password Dialog", false);
		menu.passwordInput = UI.Input(menu.password, "Password");
		UI.Button(menu.password, "Cancel", "やめる", menu, "CancelInput");
		menu.serverSetting = UI.Child(menu.mask, "Server Setting", false);
		menu.maxConnectionInput = UI.Input(menu.serverSetting, "Max Players");
		menu.serverPasswordInput = UI.Input(menu.serverSetting, "Room Password");
		UI.Button(menu.serverSetting, "Host", "開始", menu, "BeginServer");
		// Both dialogs' Cancel buttons call the same CancelInput method.
		UI.Button(menu.serverSetting, "Cancel", "やめる", menu, "CancelInput");
	}
}
