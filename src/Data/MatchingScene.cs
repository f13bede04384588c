/*
 * Builds the pre-battle VS screen. It sets up the matching menu, the decide button, two Onmyo
 * buttons and ten saved Onmyo buttons under their own panel, then lets Inspector.Fill create every
 * field still empty. Fill makes three party frames per team, three select sounds and nine skill
 * icons in each frame. Each frame then gets the skill database and has its icons hidden.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 対戦前の VS 画面: 両チームの名前と 3 部隊ずつの枠, 陰陽玉の選択, 決定 (Decide) で戦闘ステージへ.
/// </summary>
public static class MatchingScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_matching");
		var menu = UI.Add<MatchingMenu>(root, "Matching Menu");
		var go = menu.gameObject;
		var data = menu.battleData = BattleDataAsset.Get();
		// GetComponentInChildren searches root and its descendants and returns null if MenuScene
		// made no UICamera.
		menu.uiCamera = root.GetComponentInChildren<UICamera>();
		menu.decideButton = UI.Button(go, "Decide", "出陣", menu, "Decide").gameObject;
		menu.onmyoSelectButton = new[] { OnmyoButton(go, "Onmyo 1", data), OnmyoButton(go, "Onmyo 2", data) };
		menu.onmyoSelectPanel = UI.Child(go, "Saved Onmyo");
		menu.savedOnmyoDama = Enumerable.Range(0, 10).Select(i => OnmyoButton(menu.onmyoSelectPanel, "Saved Onmyo " + i, data)).ToArray();
		// Fields assigned above are non-empty, so Fill leaves them alone. The skillIcon size
		// reaches inside each frame because sizes is passed down the recursion.
		Inspector.Fill(menu, ("partyFrame1", 3), ("partyFrame2", 3), ("selectSE", 3), ("skillIcon", 9));
		foreach (var frame in menu.partyFrame1.Concat(menu.partyFrame2))
		{
			frame.skillDB = SkillDBAsset.Get();
			foreach (var icon in frame.skillIcon) icon.gameObject.SetActive(false);
		}
		// This object exists only because Fill created it just above.
		menu.onmyoSelectGuide.SetActive(false);
	}

	/// <summary>
	/// 押すと Select を呼ぶ陰陽玉の札.
	/// </summary>
	static OnmyoSelectButton OnmyoButton(GameObject parent, string name, BattleData data)
	{
		var button = UI.Add<OnmyoSelectButton>(parent, name);
		button.battleData = data;
		button.button = UI.Button(button.gameObject, "Button", "", button, "Select");
		// Fill runs after battleData and button are set, so only the button's remaining empty
		// fields get placeholders.
		return Inspector.Fill(button);
	}
}
