/*
 * Maps every StageDB stage scene to one builder, which creates a battle scene from code. The scene
 * gets a UI root with the system menu, and a BattleManager on the Manager layer. That manager
 * holds the battle length, the shared BattleData, camera rigs, six spawn transforms, team roots
 * and every prefab it clones. The prefabs come from Assets, so repeated builds reuse the cached
 * ones.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// 戦闘ステージ: StageDB のどのステージも同じ作り (絵がないので違いは名前と BGM だけ).
/// BattleManager, 6 つの出現地点 (拠点の位置), チームの親, BattleCamera, SystemMenu (ポーズ) と、
/// BattleManager が複製するプレハブ.
/// </summary>
public static class BattleScene
{
	// EventTrigger の既定の末尾 (timingMax 250 秒) を戦闘の長さとする
	const int BattleTime = 250;

	// 拠点: チーム 0 は左 (x < 0), 1 は右. 拠点 0 は上の道 (z > 7.5), 1 は本陣, 2 は下の道 (PartyBehaviour.FindNearestOutpostID)
	const float OutpostX = 17f, OutpostZ = 12f;

	/// <summary>
	/// 戦闘ステージ, Matching, キャラクターのプレハブ (AssetBundle の代わり) を登録する.
	/// </summary>
	public static void Register()
	{
		// Every stage scene name maps to the same Build, so stages differ only by scene name,
		// which also picks the BGM.
		foreach (var stage in StageDBAsset.Get().db)
			Engine.RegisterScene(stage.sceneName, Build);
		Engine.RegisterScene("Matching", MatchingScene.Build);
		// Character prefabs are registered along with the scenes, so they exist before any battle
		// scene builds.
		CharPrefabs.Register();
	}

	public static void Build()
	{
		// The BGM name is derived from the active scene; for example, a scene named Hakurei plays
		// bgm_Hakurei.
		Common.SceneBGM("bgm_" + SceneManager.GetActiveScene().name);
		var uiRoot = UI.Add<UIRoot>(null, "UI Root").gameObject;
		UI.Add<UICamera>(uiRoot, "Camera");
		Common.SystemMenu(uiRoot);
		// Runs after SystemMenu so the menu's objects get the NGUI layer too.
		BattleHUDPrefab.OnUILayer(uiRoot);

		var battle = UI.Add<BattleManager>(null, "Battle");
		// 管理の層: 演出やポーズで BattleTime が止まっても動き続け、再開させる
		battle.gameObject.layer = LayerMask.NameToLayer("Manager");
		battle.time = BattleTime;
		battle.battleData = BattleDataAsset.Get();
		// The main rig goes to BattleManager, while the event rigs go into the static
		// BattleCamera.eventCams table.
		battle.battleCamera = CameraRig("Battle Camera", true);
		// ParseeShadowBehaviour の演出用カメラ (チームごと)
		for (int i = 5; i <= 6; i++)
		{
			BattleCamera.eventCams[i] = CameraRig("Event Camera " + i, false);
			// Event rigs start inactive; the main rig stays active.
			BattleCamera.eventCams[i].gameObject.SetActive(false);
		}
		battle.spawnPoint = Enumerable.Range(0, 6).Select(i =>
		{
			var t = UI.Child(null, "Spawn Point " + i).transform;
			// Indices 0 to 2 sit at x −17 and 3 to 5 at x 17. Since z is 12·(1 − i % 3), i = 0
			// gives z 12, i = 1 gives 0 and i = 2 gives −12: top road, base, bottom road.
			t.position = new Vector3(i < 3 ? -OutpostX : OutpostX, 0f, OutpostZ * (1 - i % 3));
			return t;
		}).ToArray();
		battle.teamRoot = new[] { UI.Child(null, "Team 1").transform, UI.Child(null, "Team 2").transform };
		battle.partyPrefab = Party();
		battle.outpostPrefab = Outpost();
		battle.powerSpotPrefab = Assets.Prefab("Power Spot", p => Inspector.Fill(p.AddComponent<PowerSpotBehaviour>(), ("fires", 5)));
		battle.battleHUDPrefab = BattleHUDPrefab.Get();
		battle.playerController = Assets.Prefab("Player Controller", p =>
		{
			var pc = p.AddComponent<PlayerController>();
			pc.cursor = Marker(p, "Cursor");
			pc.moveTargetCursor = Marker(p, "Move Target");
			Inspector.Fill(pc);
		});
		battle.spectatorController = Assets.Prefab("Spectator Controller", p => p.AddComponent<SpectatorController>());
		battle.aiManager = Assets.Prefab("AI Manager", p => p.AddComponent<AIManager>());
		battle.uberFxPrefab = Assets.Prefab("Uber Fx", p => Inspector.Fill(p.AddComponent<UberFx>()));
		battle.blobShadowPrefab = Assets.Prefab("Blob Shadow", p => p.AddComponent<Projector>());
	}

	/// <summary>
	/// カメラの台: 見る地点に置いて x 軸で傾け、子 0 のカメラを距離ぶん後ろへ引く.
	/// </summary>
	static BattleCamera CameraRig(string name, bool main)
	{
		var rig = UI.Child(null, name);
		// A 55-degree tilt on x, with the camera 25 units back on local z, places it above and
		// behind the point the rig stands on.
		rig.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
		var camera = UI.Add<Camera>(rig, main ? "Main Camera" : "Camera");
		// Only the main rig is tagged MainCamera; the event cameras stay untagged.
		if (main) camera.gameObject.tag = "MainCamera";
		camera.transform.localPosition = new Vector3(0f, 0f, -25f);
		camera.gameObject.AddComponent<VignetteAndChromaticAberration>();
		camera.gameObject.AddComponent<SpecaAreaRenderer>().lineMaterial = new Material();
		return rig.AddComponent<BattleCamera>();
	}

	/// <summary>
	/// 色を変える印 (子 0 の描画部品) を持つカーソル.
	/// </summary>
	static GameObject Marker(GameObject parent, string name)
	{
		var go = UI.Child(parent, name);
		UI.Add<MeshRenderer>(go, "Mark");
		return go;
	}

	/// <summary>
	/// Shared shape of effect prefabs: particles, a renderer, a silent clip and
	/// AutoDestroyParticle. Duration defaults to one second; the two down effects use two.
	/// </summary>
	static GameObject Effect(string name, float duration = 1f)
	{
		return Assets.Prefab(name, p =>
		{
			var ps = p.AddComponent<ParticleSystem>();
			// ParticleSystem.main is a struct wrapper, and setting duration through the local copy
			// still writes to the system.
			var main = ps.main;
			main.duration = duration;
			p.AddComponent<ParticleSystemRenderer>();
			// The sound name is se_ plus the lowercased name, so Party Down gives se_party down,
			// space included.
			p.AddComponent<AudioSource>().clip = Assets.Sound("se_" + name.ToLower());
			p.AddComponent<AutoDestroyParticle>();
		});
	}

	/// <summary>
	/// 部隊: 子 0 がリーダー、子 1 が随伴の置き場 (charRoot). リーダーの置き場に選択用の当たり判定.
	/// </summary>
	static GameObject Party()
	{
		return Assets.Prefab("Party", p =>
		{
			var party = p.AddComponent<PartyBehaviour>();
			party.charRoot = new[] { UI.Child(p, "Leader").transform, UI.Child(p, "Fellow").transform };
			var selector = UI.Add<PartySelector>(party.charRoot[0].gameObject, "Selector").GetComponent<Collider>();
			selector.center = new Vector3(0f, 1f, 0f);
			selector.size = new Vector3(1.5f, 2f, 1.5f);
			party.fixedFxRoot = UI.Child(party.charRoot[0].gameObject, "Fx").transform;
			party.partyHpPrefab = BattleHUDPrefab.PartyHP();
			party.damageDisplay = Assets.Prefab("Damage Display", d => BattleHUDPrefab.OnUILayer(Inspector.Fill(d.AddComponent<DamageDisplay>()).gameObject));
			party.bulletPrefab = new[] { Bullet("Bullet Blue"), Bullet("Bullet Red") };
			party.meleePrefab = new[] { Effect("Melee 1"), Effect("Melee 2") };
			party.laserPrefab = new[] { Effect("Laser 1"), Effect("Laser 2") };
			party.dashPrefab = Effect("Dash");
			party.deadParticlePrefab = Effect("Party Down", 2f);
			party.seDepop = Assets.Sound("se_party_down");
			// Fill targets the leader slot object here, not the party root.
			Inspector.Fill(party, party.charRoot[0].gameObject);
		});
	}

	/// <summary>
	/// 砲台の弾: 撃つ音、子 0 にクリティカルの音. 放出の長さだけ攻撃の姿勢が続く.
	/// </summary>
	static GameObject Bullet(string name)
	{
		return Assets.Prefab(name, p =>
		{
			var main = p.AddComponent<ParticleSystem>().main;
			main.duration = 0.5f;
			main.startDelay = 0.1f;
			main.startSpeed = 20f;
			p.AddComponent<ParticleSystemRenderer>();
			p.AddComponent<AudioSource>().clip = Assets.Sound("se_shot", 0.2f);
			UI.Add<AudioSource>(p, "Critical").clip = Assets.Sound("se_shot_critical", 0.3f);
		});
	}

	/// <summary>
	/// 拠点: 子 0 が見た目 (Show で隠す) で、選択用の当たり判定を持つ.
	/// </summary>
	static GameObject Outpost()
	{
		return Assets.Prefab("Outpost", p =>
		{
			var outpost = p.AddComponent<OutpostBehaviour>();
			p.AddComponent<AudioSource>().clip = Assets.Sound("se_siege", 2f);
			var selector = UI.Add<OutpostSelector>(p, "Model").GetComponent<Collider>();
			selector.center = new Vector3(0f, 1.5f, 0f);
			selector.size = new Vector3(3f, 3f, 3f);
			outpost.protectCircle = UI.Add<MeshRenderer>(p, "Protect Circle").gameObject;
			outpost.outerRing = UI.Add<MeshRenderer>(p, "Outer Ring").gameObject;
			outpost.ironwallBarrier = UI.Add<MeshRenderer>(p, "Ironwall Barrier").gameObject;
			// The barrier starts hidden, while the protect circle and outer ring start shown.
			outpost.ironwallBarrier.SetActive(false);
			outpost.outerRingSize = 5f;
			outpost.siegeDamageInterval = 2.5f;
			outpost.deadParticlePrefab = Effect("Outpost Down", 2f);
			outpost.seDepop = Assets.Sound("se_outpost_down");
			Inspector.Fill(outpost);
		});
	}
}
