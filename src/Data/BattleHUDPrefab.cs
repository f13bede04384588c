/*
 * Builds the battle HUD prefab and the party HP prefab through Assets.Prefab. Cutin sprites get
 * readable text children, Inspector.Fill supplies the remaining fields, and every cutin and gauge
 * starts hidden. Both prefabs are moved to the NGUI layer as the last step of building them.
 */
using UnityEngine;

/// <summary>
/// 戦闘の HUD: 時間, チームのゲージ, スペカの霊力, 演出 (スペカ, 陰陽玉, 撤退, 開戦と決着) と部隊の HP 表示.
/// 絵の文字 (開戦, 勝利など) は子のラベルで読めるようにする.
/// </summary>
public static class BattleHUDPrefab
{
	/// <summary>
	/// Field name and count pairs, passed to every Inspector.Fill call on the HUD and its two
	/// cutins.
	/// </summary>
	static readonly (string, int)[] sizes =
	{
		("specaPower", 12), ("specaFire", 12), ("specaPowerBroken", 12),
		("texture", 3), ("particles", 4), ("musicNotes", 3), ("concertSE", 3), ("paperdolls", 6),
	};

	public static GameObject Get()
	{
		return Assets.Prefab("Battle HUD", p =>
		{
			var hud = p.AddComponent<BattleHUD>();
			hud.time = UI.Label(p, "Time");
			hud.teamName = new[] { UI.Label(p, "Team Name 1"), UI.Label(p, "Team Name 2") };
			var end = hud.endGameCutin = UI.Add<EndGameCutin>(p, "End Game Cutin");
			end.caption = UI.Label(UI.Child(end.gameObject, "Caption Panel", false), "Caption");
			end.openBattleSprite = Sprite(end.gameObject, "Open Battle", "開戦");
			end.victorySprite = Sprite(end.gameObject, "Victory", "勝利");
			end.loseSprite = Sprite(end.gameObject, "Lose", "敗北");
			end.drawGameSprite = Sprite(end.gameObject, "Draw Game", "引き分け");
			var retreat = hud.retreatCutin = UI.Add<RetreatCutin>(p, "Retreat Cutin");
			retreat.retreat = Sprite(retreat.gameObject, "Retreat", "撤退");
			retreat.eliminate = Sprite(retreat.gameObject, "Eliminate", "撃破");
			retreat.outpost = Sprite(retreat.gameObject, "Outpost Down", "拠点陥落");
			Inspector.Fill(end, sizes);
			Inspector.Fill(retreat, sizes);
			Inspector.Fill(hud, sizes);
			UI.Add<ParticleSystem>(hud.powerSpotParticle.gameObject, "Glow");
			// 演出, 演奏のゲージ, 陰陽玉の表示は出番まで隠れている
			foreach (var gauge in hud.concertGauge) gauge.gameObject.SetActive(false);
			hud.onmyoDisplay.SetActive(false);
			// Every direct child of the end cutin starts inactive, whatever created it.
			foreach (Transform t in end.transform) t.gameObject.SetActive(false);
			foreach (var cutin in new MonoBehaviour[] { hud.specaCutin, hud.onmyoCutin, retreat, end })
				cutin.gameObject.SetActive(false);
			OnUILayer(p);
		});
	}

	/// <summary>
	/// NGUI の層に置く: 戦闘のポーズ (BattleTime.isPaused) でも止まらない.
	/// </summary>
	public static GameObject OnUILayer(GameObject go)
	{
		// Passing true includes inactive children, so the cutins hidden above still get the layer.
		foreach (var t in go.GetComponentsInChildren<Transform>(true))
			t.gameObject.layer = LayerMask.NameToLayer("NGUI");
		return go;
	}

	static UISprite Sprite(GameObject parent, string name, string text)
	{
		var sprite = UI.Sprite(parent, name);
		UI.Label(sprite.gameObject, "Text", text);
		return sprite;
	}

	/// <summary>
	/// 部隊の HP 表示: root の下に全部 (root ごと出し入れされる).
	/// </summary>
	public static GameObject PartyHP()
	{
		return Assets.Prefab("Party HP", p =>
		{
			var hp = p.AddComponent<PartyHP>();
			hp.root = UI.Child(p, "Root");
			OnUILayer(Inspector.Fill(hp, hp.root).gameObject);
		});
	}
}
