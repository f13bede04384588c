/*
 * Builds the Onmyo edit screen. It sets up the select menu and its database, the yin and yang
 * grids with description labels, one item prefab per list, a hidden saved list with one row per
 * slot counted by SaveData.OnmyoDamaCount, and the save, open and back buttons.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 陰陽玉の編集画面: 陰と陽の一覧, 保存した 10 の組み合わせ. 体験版では入る前に断られる.
/// </summary>
public static class OnmyoScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<OnmyoSelectMenu>(root, "Onmyo Menu");
		var go = menu.gameObject;
		menu.onmyoDB = OnmyoDBAsset.Get();
		menu.selectSE = Assets.Sound("se_select", 0.3f);
		// -1 in both means that neither list has a selection.
		menu.selectedYin = menu.selectedYan = -1;
		menu.yinGrid = UI.Add<UIGrid>(go, "Yin List");
		menu.yinDesc = UI.Label(go, "Yin Text");
		menu.yanGrid = UI.Add<UIGrid>(go, "Yang List");
		menu.yanDesc = UI.Label(go, "Yang Text");
		menu.onmyoYinItemPrefab = Assets.Prefab("Yin Item", p => Item(p, true));
		menu.onmyoYanItemPrefab = Assets.Prefab("Yang Item", p => Item(p, false));

		menu.savedList = UI.Child(go, "Saved List", false);
		// Each row's Select goes to the row itself, while Delete goes to the menu with the 0-based
		// index i. So the row named "Saved 1" deletes index 0.
		menu.savedItems = Enumerable.Range(0, SaveData.OnmyoDamaCount).Select(i =>
		{
			// 行ごと: クリックで選ぶ, 削除ボタン
			var item = UI.Add<OnmyoSelectButton>(menu.savedList, "Saved " + (i + 1));
			item.button = item.GetComponent<UIButton>();
			item.button.onClick.Add(UI.Call(item, "Select"));
			item.battleData = BattleDataAsset.Get();
			item.yinLabel = UI.Label(item.gameObject, "Yin");
			item.yanLabel = UI.Label(item.gameObject, "Yang");
			UI.Button(item.gameObject, "Delete", "削除", menu, "DeleteOnmyoDama", i);
			return item;
		}).ToArray();
		UI.Button(menu.savedList, "Close", "閉じる", menu, "CloseSavedList");

		UI.Button(go, "Save", "保存", menu, "SaveCurrent");
		UI.Button(go, "Saved", "保存済み", menu, "OpenSavedList");
		UI.Button(go, "Back", "戻る", menu, "Back");
	}

	/// <summary>
	/// Builds one list entry prefab; the yin flag tells a yin entry from a yang entry.
	/// </summary>
	static void Item(GameObject p, bool yin)
	{
		var item = p.AddComponent<OnmyoItemButton>();
		item.yin = yin;
		item.baseSprite = p.AddComponent<UISprite>();
		item.selected = UI.Child(p, "Selected");
		item.label = UI.Label(p, "Label");
		item.hoverSE = Assets.Sound("se_hover", 0.2f);
	}
}
