/*
 * Builds the Onmyo database asset from two fixed tables, yin and yang. Each row holds an effect
 * name, two parameters and a description with [p1] and [p2] placeholders. Get loads or creates the
 * asset with Fill as its creation step and refills the asset when the first yin entry's effect
 * prefab is gone. Fill maps every row through Data, which also builds a prefab with a sound and
 * particles for each effect.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 陰陽玉データベース (OnmyoDB). 陰は出撃中ずっと効くバフ、陽は使ったときの効果 (OnmyoEffects).
/// 陰: param1 = 量. 陽: param1 = 秒数か割合, param2 = 量.
/// </summary>
public static class OnmyoDBAsset
{
	/// <summary>
	/// The row order becomes the order of db.dbYin, and unused parameters are 0.
	/// </summary>
	static readonly (string effect, int p1, int p2, string desc)[] yin =
	{
		("勇武", 4, 0, "陰陽玉を使うまで、パーティの攻撃力+[p1]。"),
		("堅牢", 10, 0, "陰陽玉を使うまで、パーティの受けるダメージ-[p1]%。"),
		("叡智", 6, 0, "陰陽玉を使うまで、パーティの知力+[p1]。"),
		("機先", 1, 0, "陰陽玉を使うまで、パーティの射程+[p1]。連射も少し速くなる。"),
		("捷疾", 2, 0, "陰陽玉を使うまで、パーティの移動速度+[p1]。"),
		("撃滅", 3, 10, "陰陽玉を使うまで、砦の攻撃力+[p1]、砦の受けるダメージ-[p2]%。"),
		("康寧", 3, 0, "陰陽玉を使うまで、パーティの復帰時間-[p1]秒。"),
	};

	/// <summary>
	/// Same row shape as yin; the row order becomes the order of db.dbYan.
	/// </summary>
	static readonly (string effect, int p1, int p2, string desc)[] yan =
	{
		("捲土重来", 10, 0, "撃破されていない敵パーティに、最大ライフの[p1]%のダメージ。"),
		("三宝荒神", 8, 0, "すべての敵パーティに、最大ライフの[p1]%のダメージ。"),
		("炎帝", 20, 8, "[p1]秒間、味方パーティの攻撃力+[p2]。"),
		("蒼帝", 20, 20, "[p1]秒間、味方パーティの受けるダメージ-[p2]%。"),
		("玄帝", 20, 10, "[p1]秒間、味方パーティの知力+[p2]。"),
		("白帝", 20, 3, "[p1]秒間、味方パーティの移動速度+[p2]。"),
		("険隘", 15, 3, "[p1]秒間、敵パーティの移動速度-[p2]。"),
		("金城", 30, 0, "本陣の砦のライフを最大値の[p1]%回復する。"),
		("四時", 0, 0, "残り時間を延ばし、スペルカードのパワーを得る。残り時間が少ないほど効果が大きい。"),
		("恢癒", 300, 0, "味方パーティのライフを[p1]回復する。"),
	};

	public static OnmyoDB Get()
	{
		var db = Assets.Asset<OnmyoDB>("OnmyoDB", Fill);
		// Engine.Reset で演出プレハブが壊れていたら作り直す
		if (!db.dbYin[0].fxPrefab) Fill(db);
		return db;
	}

	static void Fill(OnmyoDB db)
	{
		db.dbYin = yin.Select(Data).ToArray();
		db.dbYan = yan.Select(Data).ToArray();
	}

	static OnmyoData Data((string effect, int p1, int p2, string desc) o)
	{
		// The effect string serves as the display name, the effect key and the prefab suffix. For
		// example, the 炎帝 row gives param1 20, param2 8 and the prefab "Onmyo Fx 炎帝".
		return new OnmyoData { name = o.effect, desc = o.desc, effect = o.effect, param1 = o.p1, param2 = o.p2, fxPrefab = Fx(o.effect) };
	}

	/// <summary>
	/// 効果の演出: 音とパーティクル.
	/// </summary>
	static GameObject Fx(string effect)
	{
		return Assets.Prefab("Onmyo Fx " + effect, go =>
		{
			// The sound name is "se_onmyo_" plus the effect string.
			go.AddComponent<AudioSource>().clip = Assets.Sound("se_onmyo_" + effect, 1.5f);
			go.AddComponent<ParticleSystem>();
			go.AddComponent<AutoDestroyParticle>();
		});
	}
}
