/*
 * Builds the challenge menu scene from code: twelve member displays, buttons wired by method name
 * to ChallengeMenu, and a stage selector made by the public StageSelect.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// チャレンジモード: 自軍と敵軍の 12 人, AI の強さ, ステージ選択. 体験版では入る前に断られる.
/// </summary>
public static class ChallengeScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_menu");
		var menu = UI.Add<ChallengeMenu>(root, "Challenge Menu");
		var go = menu.gameObject;
		var battleData = menu.battleData = BattleDataAsset.Get();
		menu.stageDB = StageDBAsset.Get();
		menu.randomIcon = Assets.Blank("face_random");
		menu.aiLevelSlider = UI.Slider(go, "AI Level", menu, "ChangeAILevel");
		menu.display = Enumerable.Range(0, 12).Select(i =>
		{
			// Indices 0 to 5 are named Own 1 to 6, and 6 to 11 Enemy 1 to 6; for example, i = 7
			// gives Enemy 2.
			var display = UI.Add<PartyMemberDisplay>(go, (i < 6 ? "Own " : "Enemy ") + (i % 6 + 1));
			display.faceIcon = UI.Texture(display.gameObject, "Face");
			display.charName = UI.Label(display.gameObject, "Name");
			display.specaName = UI.Label(display.gameObject, "Speca");
			display.stars = PartyScene.Stars(display.gameObject);
			return display;
		}).ToArray();
		UI.Button(go, "Own Party", "自軍編成", menu, "BuildParty1");
		UI.Button(go, "Enemy Party", "敵軍編成", menu, "BuildParty2");
		UI.Button(go, "Random Enemy", "敵軍ランダム", menu, "BuildRandomParty");
		UI.Button(go, "Decide", "決定", menu, "Decide");
		UI.Button(go, "Back", "戻る", menu, "Back");

		StageSelect(go, battleData, menu.stageDB);
	}

	/// <summary>
	/// ステージ選択 (チャレンジと通信対戦の部屋): ボタンの絵の名前が "Stage " + シーン名.
	/// </summary>
	public static void StageSelect(GameObject go, BattleData battleData, StageDB stageDB)
	{
		var stage = UI.Add<StageSelectButton>(go, "Stage Select");
		stage.battleData = battleData;
		stage.stageSelectSE = Assets.Sound("se_stage", 0.3f);
		stage.selectedStage = UI.Button(stage.gameObject, "Stage", "ステージ", stage, "StartSelectStage");
		stage.selectedStage.gameObject.AddComponent<UISprite>();
		stage.stageList = UI.Child(stage.gameObject, "Stage List", false);
		// Random is prepended, so button 0 is StageData.Random and button k is db entry k − 1.
		stage.stageButton = stageDB.db.Select(s => s.sceneName).Prepend(StageData.Random.sceneName).Select(name =>
		{
			var button = UI.Button(stage.stageList, name, "", null, null);
			var sprite = button.gameObject.AddComponent<UISprite>();
			sprite.spriteName = "Stage " + name;
			// Each button passes its own sprite, named Stage plus its scene name, to SelectStage.
			button.onClick.Add(UI.Call(stage, "SelectStage", sprite));
			return button;
		}).ToArray();
		// Cancel calls the same SelectStage with null instead of a sprite.
		UI.Button(stage.stageList, "Cancel", "やめる", stage, "SelectStage", (object)null);
	}
}
