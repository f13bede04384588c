/*
 * Builds the scenario screen from the event database. It makes a panel on a wheel for each
 * scenario and one chapter panel for each of its chapters, plus wheel controls. It also builds a
 * fading chapter info box with title, stage, description, progress, ten event-flag buttons and
 * four hidden face icons, then decide and back buttons. Scenario and chapter ids are 1-based, as
 * the database calls take them. Panel puts every panel inside its own pivot object.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// シナリオ画面: シナリオのパネルの輪, 開いたシナリオの章のパネル, 章の情報 (説明, ステージ, 達成度, 達成フラグと条件のキャラクター).
/// </summary>
public static class ScenarioScene
{
	public static void Build()
	{
		var root = Common.MenuScene("bgm_scenario");
		var menu = UI.Add<ScenarioMenu>(root, "Scenario Menu");
		var go = menu.gameObject;
		var db = menu.eventDB = EventDBAsset.Get();
		menu.battleData = BattleDataAsset.Get();
		menu.stageDB = StageDBAsset.Get();
		menu.eventManagerPrefab = EventManagerPrefab.Get();
		menu.wheelSE = Assets.Sound("se_wheel", 0.3f);
		menu.newChapterSE = Assets.Sound("se_new_chapter", 1f);
		menu.newSignPrefab = Assets.Prefab("New Sign", p =>
		{
			UI.Label(p, "Label", "NEW");
			UI.Add<ParticleSystem>(p, "Sparkle");
		});

		// 輪: パネルはそれぞれ回転の軸 (Pivot) の子. 章のパネルはシナリオのパネルが隠れても見えるよう輪の直下
		menu.wheelRoot = UI.Child(go, "Wheel");
		menu.wheelUp = UI.Button(go, "Wheel Up", "▲", menu, "WheelUp");
		menu.wheelDown = UI.Button(go, "Wheel Down", "▼", menu, "WheelDown");
		menu.wheelClose = UI.Button(go, "Wheel Close", "閉じる", menu, "WheelClose");
		// Scenario ids run from 1 to the count, so 3 scenarios give "Scenario 1" to "Scenario 3"
		// with sprites panel_s01 to panel_s03 through the "00" format.
		menu.scenarioPanel = Enumerable.Range(1, db.GetScenarioCount()).Select(s =>
		{
			var panel = Panel<ScenarioPanel>(menu.wheelRoot, "Scenario " + s, db.GetScenarioName(s), "panel_s" + s.ToString("00"));
			panel.menu = menu;
			panel.scenarioID = s;
			panel.locked = UI.Sprite(panel.gameObject, "Locked", "panel lock");
			panel.chapters = Enumerable.Range(1, db.GetChapterCount(s)).Select(c =>
			{
				// Chapter panels are created under wheelRoot, not under their scenario's panel,
				// with names such as "Chapter 2-3".
				var chapter = Panel<ScenarioChapterPanel>(menu.wheelRoot, "Chapter " + s + "-" + c, db.GetChapterData(s, c).chapterName, "panel_chapter");
				chapter.menu = menu;
				chapter.chapterID = c;
				return chapter;
			}).ToArray();
			return panel;
		}).ToArray();
		// This array is 0-based, so scenario s uses index s−1, and index 0 holds title_s01.
		menu.scenarioTitleSpriteName = Enumerable.Range(1, db.GetScenarioCount()).Select(s => "title_s" + s.ToString("00")).ToArray();

		// 章の情報
		var info = UI.Add<UIWidget>(go, "Chapter Info");
		var fade = info.gameObject.AddComponent<TweenAlpha>();
		// Fades in from alpha 0 over 0.3 seconds and stays disabled until played.
		fade.from = 0f;
		fade.duration = 0.3f;
		fade.enabled = false;
		menu.chapterInfoTween = fade;
		var box = info.gameObject;
		menu.scenarioTitle = UI.Sprite(box, "Scenario Title");
		menu.stageNamePanel = UI.Sprite(box, "Stage Name");
		menu.chapterDesc = UI.Label(box, "Description");
		menu.textPlotDelay = 0.03f;
		menu.tutorialDisp = UI.Sprite(box, "Tutorial");
		menu.eventProgress = UI.Label(box, "Progress");
		menu.eventFlagSelector = UI.Sprite(box, "Flag Selector").gameObject;
		// 達成フラグのボタンは番号 (1 から) の名前で、押すと条件のキャラクターの顔を出す
		menu.eventFlags = Enumerable.Range(1, 10).Select(i =>
		{
			// The null target means UI.Button adds no handler; the click is wired next and passes
			// the button's own GameObject.
			var flag = UI.Button(box, i.ToString(), i.ToString(), null, null);
			flag.gameObject.AddComponent<UISprite>();
			flag.onClick.Add(UI.Call(menu, "SelectEventFlag", flag.gameObject));
			flag.gameObject.SetActive(false);
			return flag;
		}).ToArray();
		// Four sprite names in this order: off, off hover, on, on hover.
		menu.eventFlagSpriteName = new[] { "flag off", "flag off hover", "flag on", "flag on hover" };
		// 章を開くまでは隠れている
		menu.eventFaceTitle = UI.Label(box, "Faces Title", "達成条件のキャラクター").gameObject;
		// Each icon sits in its own inactive "Face n" holder.
		menu.eventFaceIcons = Enumerable.Range(1, 4).Select(i => UI.Texture(UI.Child(box, "Face " + i, false), "Icon")).ToArray();
		menu.eventFaceTitle.SetActive(false);

		UI.Button(go, "Decide", "決定", menu, "Decide");
		UI.Button(go, "Back", "戻る", menu, "Back");
	}

	// 名前と絵を持ち、選ばれると白く、外れると灰色になるパネル
	static T Panel<T>(GameObject wheel, string name, string text, string spriteName) where T : Component
	{
		// The sprite object is named name and placed under a "name Pivot" child of the wheel; the
		// tween, label and component T all go on the sprite object.
		var sprite = UI.Sprite(UI.Child(wheel, name + " Pivot"), name, spriteName);
		var tween = sprite.gameObject.AddComponent<TweenColor>();
		tween.from = Color.gray;
		tween.duration = 0.2f;
		tween.enabled = false;
		UI.Label(sprite.gameObject, "Label", text);
		return sprite.gameObject.AddComponent<T>();
	}
}
