/*
 * Builds the party edit screen around one PartyMenu. It creates the character grid with sort and
 * skill-filter controls, six slots plus an outside drop target, three pair status panels, the
 * selected member's status, a sliding detail panel, and the saved-party list with its save dialog.
 * The member panel and the saved-party row are prefabs built once and handed to the menu.
 * NameByChar renames each copied member panel at Start.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// パーティ編成画面: キャラクター一覧, 6 つの枠, ペアと合計のステータス, 詳細, 保存済みパーティ.
/// </summary>
public static class PartyScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<PartyMenu>(root, "Party Menu");
		var go = menu.gameObject;
		menu.battleData = BattleDataAsset.Get();
		menu.slotSE = Assets.Sound("se_slot", 0.3f);
		menu.switchSE = Assets.Sound("se_switch", 0.3f);
		menu.memberPanelPrefab = Assets.Prefab("Party Member Panel", MemberPanel);
		menu.savedPartyPrefab = Assets.Prefab("Saved Party", SavedItem);

		// 一覧: 一列に並べ、並べ替えと特技の絞り込み
		var grid = menu.memberGrid = UI.Add<PartyMemberGrid>(go, "Member Grid");
		// The column step of the grid's cells.
		grid.cellWidth = 120f;
		// Only this button's label is kept, so its text, which starts as ＨＰ, can be changed later.
		// The cost and name sort buttons are only wired.
		grid.sortStatLabel = UI.Button(go, "Sort Stat", "ＨＰ", grid, "ChangeSortMethodStat").GetComponentInChildren<UILabel>();
		UI.Button(go, "Sort Cost", "コスト", grid, "ChangeSortMethodCost");
		UI.Button(go, "Sort Name", "名前", grid, "ChangeSortMethodName");
		// The popup sits on the filter button's own object, and choosing an entry calls
		// SelectSkillFilter.
		grid.skillFilterPopup = UI.Button(go, "Skill Filter", "特技", grid, "StartSkillFilter").gameObject.AddComponent<UIPopupList>();
		grid.skillFilterPopup.onChange.Add(UI.Call(grid, "SelectSkillFilter"));

		// 枠: 0-1, 2-3, 4-5 がペア. 枠の外へのドロップは外す
		menu.memberSlot = Enumerable.Range(0, 6).Select(i => Slot(menu, "Slot " + (i + 1), i)).ToArray();
		// Id -1 marks the area outside the slots, which gets a collider to receive drops.
		menu.outsideMemberSlot = Slot(menu, "Outside", -1);
		menu.outsideMemberSlot.gameObject.AddComponent<Collider2D>();
		// One panel per pair, named Party 1 to Party 3.
		menu.partyStatusPanel = Enumerable.Range(1, 3).Select(i => StatusPanel(go, "Party " + i + " Status")).ToArray();
		menu.totalCost = UI.Label(go, "Total Cost");

		// 選んだキャラクターのステータス. 枠のキャラクターをここへ落とすと元の枠に戻る
		var status = menu.memberStatusPanel = StatusPanel(go, "Member Status");
		// Both the status panel and the face icon get a menu reference for their drop and
		// selection handlers.
		status.gameObject.AddComponent<PartyMemberDetail>().menu = menu;
		menu.memberStatusFaceIcon = UI.Texture(status.gameObject, "Selected Face");
		menu.memberStatusFaceIcon.gameObject.AddComponent<PartyMemberSelected>().menu = menu;
		menu.memberStatusCharName = UI.Label(status.gameObject, "Name");
		menu.memberStatusSpecaName = UI.Label(status.gameObject, "Speca");
		menu.memberStatusSpecaCost = UI.Label(status.gameObject, "Speca Cost");

		// 詳細: ダブルクリックで左から滑り込み, クリックで左へ消える (消えたら OnFinishHideDetail)
		menu.detailPanel = UI.Texture(go, "Detail");
		menu.detailPanel.gameObject.AddComponent<Collider2D>().enabled = false;
		var tween = menu.detailPanel.gameObject.AddComponent<TweenPosition>();
		// The start position is one screen width to the left, read once at build time, so a later
		// change in resolution does not move it.
		tween.from = new Vector3(-Screen.width, 0f, 0f);
		tween.duration = 0.3f;
		tween.enabled = false;
		tween.onFinished.Add(UI.Call(menu, "OnFinishHideDetail"));
		menu.detailTween = tween;
		// A click anywhere on the panel calls HideDetail.
		menu.detailPanel.gameObject.AddComponent<UIButton>().onClick.Add(UI.Call(menu, "HideDetail"));
		var detail = UI.Child(menu.detailPanel.gameObject, "Content");
		menu.detailSpecaName = UI.Label(detail, "Speca");
		menu.detailSpecaDesc = UI.Label(detail, "Speca Text");
		menu.detailSpecaCost = UI.Label(detail, "Speca Cost");
		menu.detailStatusPanel = StatusPanel(detail, "Status");
		menu.detailSpecaArea = UI.Add<SpecaAreaRenderer>(detail, "Speca Area");
		menu.detailSpecaAreaRoot = menu.detailSpecaArea.transform;
		// The switch button has an empty label, gets a sprite for its look and starts hidden.
		var sw = UI.Button(detail, "Switch", "", menu, "SwitchSpecaDetail");
		menu.detailSpecaSwitch = sw.gameObject.AddComponent<UISprite>();
		sw.gameObject.SetActive(false);
		menu.detailFlavorText = UI.Label(detail, "Flavor Text");

		// 保存済みパーティと保存の名前入力
		menu.mask = UI.Sprite(go, "Party Mask").gameObject;
		menu.mask.SetActive(false);
		menu.savedParty = UI.Child(go, "Saved Parties", false);
		menu.savedPartyList = UI.Add<UIGrid>(menu.savedParty, "List");
		// One saved party per line.
		menu.savedPartyList.maxPerLine = 1;
		// The cast makes args an array holding one null instead of a null array, so UI.Call passes
		// LoadDeck a single null argument.
		UI.Button(menu.savedParty, "Close", "閉じる", menu, "LoadDeck", (object)null);
		menu.saveDialog = UI.Child(go, "Save Dialog", false);
		// Submitting the name field and clicking Save both call ExecuteSaveDeck.
		menu.partyNameInput = UI.Input(menu.saveDialog, "Party Name", menu, "ExecuteSaveDeck");
		UI.Button(menu.saveDialog, "Save Party", "保存", menu, "ExecuteSaveDeck");
		UI.Button(menu.saveDialog, "Cancel Save", "やめる", menu, "CancelSaveDeck");

		UI.Button(go, "Save", "保存", menu, "SaveDeck");
		UI.Button(go, "Load", "読込", menu, "OpenSave");
		menu.onmyoBuildButton = UI.Button(go, "Onmyo", "陰陽玉", menu, "OnmyoBuild");
		UI.Button(go, "Decide", "決定", menu, "Decide");
		UI.Button(go, "Back", "戻る", menu, "Back");
	}

	static PartyMemberSlot Slot(PartyMenu menu, string name, int id)
	{
		var slot = UI.Add<PartyMemberSlot>(menu.gameObject, name);
		slot.menu = menu;
		slot.slotID = id;
		return slot;
	}

	/// <summary>
	/// 能力値と特技アイコン (特技の数だけ、ツールチップ付き).
	/// </summary>
	public static PartyMemberStatusPanel StatusPanel(GameObject parent, string name)
	{
		var panel = UI.Add<PartyMemberStatusPanel>(parent, name);
		var go = panel.gameObject;
		panel.skillDB = SkillDBAsset.Get();
		panel.HP = UI.Label(go, "HP");
		panel.ATK = UI.Label(go, "ATK");
		panel.INT = UI.Label(go, "INT");
		panel.RNG = UI.Label(go, "RNG");
		panel.SPD = UI.Label(go, "SPD");
		panel.COST = UI.Label(go, "COST");
		panel.skillIcon = System.Enum.GetNames(typeof(SkillType)).Select((s, i) =>
		{
			var icon = UI.Texture(go, "Skill " + (i + 1));
			icon.gameObject.AddComponent<PartyMemberSkillTooltip>();
			return icon;
		}).ToArray();
		return panel;
	}

	/// <summary>
	/// ★の印 3 つ (ランク 1 ~ 3、初めは消えている).
	/// </summary>
	public static GameObject[] Stars(GameObject parent)
	{
		return Enumerable.Range(1, 3).Select(i => UI.Child(parent, "Star " + i, false)).ToArray();
	}

	/// <summary>
	/// キャラクター 1 人のパネル: 枠に入れた時の大きな表示と、一覧の小さな表示.
	/// </summary>
	static void MemberPanel(GameObject p)
	{
		var panel = p.AddComponent<PartyMemberPanel>();
		p.AddComponent<UIDragDropItem>();
		// 当たり判定: 枠に入ったパネルは枠の上にあり、そこへのドロップはパネルが受ける
		p.AddComponent<Collider2D>();
		// NameByChar runs at Start and renames each copy.
		p.AddComponent<NameByChar>();
		panel.rootWidget = p.AddComponent<UIWidget>();
		panel.memberPanleRoot = UI.Add<UIWidget>(p, "Member View");
		var m = panel.memberPanleRoot.gameObject;
		panel.faceIcon = UI.Texture(m, "Face");
		panel.charName = UI.Label(m, "Name");
		panel.specaName = UI.Label(m, "Speca");
		panel.stars = Stars(m);
		panel.listItemRoot = UI.Add<UIWidget>(p, "List View");
		var l = panel.listItemRoot.gameObject;
		panel.listItemRoot.height = 30;
		panel.listCharName = UI.Label(l, "Name");
		panel.listCostLabel = UI.Label(l, "Cost");
		panel.listStatLabel = UI.Label(l, "Stat");
		panel.listStars = Stars(l);
	}

	static void SavedItem(GameObject p)
	{
		var item = p.AddComponent<PartySavedItem>();
		item.partyName = UI.Label(p, "Party Name");
		var members = Enumerable.Range(1, 6).Select(i => UI.Child(p, "Member " + i)).ToArray();
		item.faceIcon = members.Select(m => UI.Texture(m, "Face")).ToArray();
		item.charName = members.Select(m => UI.Label(m, "Name")).ToArray();
		item.specaName = members.Select(m => UI.Label(m, "Speca")).ToArray();
		// SelectMany flattens 6 members × 3 stars into 18 entries, so star k of member m sits at
		// index (m−1)×3 + (k−1); member 2's first star is index 3.
		item.stars = members.SelectMany(Stars).ToArray();
		// Delete is handled by the item itself, not by the menu.
		UI.Button(p, "Delete", "削除", item, "Delete");
	}
}

/// <summary>
/// 複製されたキャラクターパネルに、キャラクターの英名 (ランクがあれば番号付き) を付ける: プレイヤーが名前で指せるように.
/// </summary>
public class NameByChar : MonoBehaviour
{
	void Start()
	{
		// Requires a PartyMemberPanel on the same object whose status is set before Start.
		var id = GetComponent<PartyMemberPanel>().status.charID;
		// A type with rank 2 gives "<type> 2", and rank 0 or below gives the bare type name.
		name = id.rank > 0 ? id.type + " " + id.rank : id.type.ToString();
	}
}
