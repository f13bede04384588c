/*
 * Builds the spell-card effect array for a character type. The result is a copy of the blank array
 * in which one entry is replaced by a built prefab for each of three types, and every other type
 * gets the plain copy. Each prefab is built once through Assets.Prefab and has the parts its
 * effect script reads.
 */
using UnityEngine;

/// <summary>
/// スペカの演出 (BattleChar.specaFx) のうち、カードのコードが部品を読むもの. ほかは白紙のエフェクト.
/// ルーミアの [0] は闇の球 (BuffNightBird)、咲夜の [1] は時計 (ザワールド)、フランドールの [1] は鎖 (遊んでくれるの).
/// </summary>
public static class SpecaFxPrefabs
{
	public static GameObject[] For(CharType type, GameObject[] blank)
	{
		// The copy leaves the shared blank array unchanged. The index 1 cases need at least two
		// entries.
		var fx = (GameObject[])blank.Clone();
		switch (type)
		{
			case CharType.Rumia: fx[0] = NightBird(); break;
			case CharType.Sakuya: fx[1] = TheWorld(); break;
			case CharType.Frandre: fx[1] = Chain(); break;
		}
		return fx;
	}

	static GameObject NightBird()
	{
		return Assets.Prefab("Speca Fx Night Bird", p =>
		{
			var fx = p.AddComponent<SpecaFxNightBird>();
			fx.sphere = UI.Add<MeshRenderer>(p, "Sphere");
			fx.biteFx = UI.Add<ParticleSystem>(p, "Bite");
			fx.startSE = Assets.Sound("se_nightbird");
			fx.biteSE = Assets.Sound("se_nightbird_bite");
		});
	}

	// 時計は子に置く (SpecaFxTheWorld は終わると親ごと消す)
	static GameObject TheWorld()
	{
		return Assets.Prefab("Speca Fx The World", p =>
		{
			var clock = UI.Child(p, "Clock");
			clock.AddComponent<AudioSource>().clip = Assets.Sound("se_theworld_tick", 7f);
			var fx = clock.AddComponent<SpecaFxTheWorld>();
			fx.longHand = UI.Child(clock, "Long Hand").transform;
			fx.shortHand = UI.Child(clock, "Short Hand").transform;
			fx.startSE = Assets.Sound("se_theworld");
		});
	}

	static GameObject Chain()
	{
		return Assets.Prefab("Speca Fx Chain", p =>
		{
			var fx = p.AddComponent<SpecaFxAsonde>();
			// Reuses a LineRenderer that is already on the prefab root.
			fx.line = p.GetComponent<LineRenderer>() ?? p.AddComponent<LineRenderer>();
			for (int i = 0; i < 3; i++)
			{
				// The anchors and nodes arrays are only written here and must already hold at
				// least three entries.
				fx.anchors[i] = UI.Child(p, "Anchor " + i).transform;
				fx.nodes[i] = UI.Add<Rigidbody>(p, "Node " + i);
			}
		});
	}
}
