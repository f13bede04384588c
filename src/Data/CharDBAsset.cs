/*
 * Builds the CharDB from three tables. people gives names and flavor per type; ranks gives one
 * CharStatus row per type and rank; cards gives the SpecaBehaviour prefab each row's speca key
 * points to. Rows follow the ranks order, so db indices follow that table. Skill letters become a
 * bitmask, and prefabs, face icons and detail textures come from the Assets cache by name.
 */
using System;
using System.Linq;
using UnityEngine;
using Form = SpecaBehaviour.SpecaArea.Form;
using Filter = SpecaBehaviour.FilterType;
using Effect = SpecaBehaviour.EffectType;

/// <summary>
/// キャラクターデータベース (CharDB): 体験版の 11 人とそのランク、ザコ.
/// </summary>
public static class CharDBAsset
{
	// 種類ごと: 名前, ルビ, 詳細の説明
	static readonly (CharType type, string name, string ruby, string flavor)[] people =
	{
		(CharType.Reimu, "博麗霊夢", "はくれいれいむ", "博麗神社の巫女。異変が起きると勘を頼りに飛び出していく。"),
		(CharType.Marisa, "霧雨魔理沙", "きりさめまりさ", "魔法の森に住む普通の魔法使い。火力こそが正義。"),
		(CharType.Rumia, "ルーミア", "るーみあ", "闇を操る宵闇の妖怪。暗闇の中では何も見えていない。"),
		(CharType.Daiyousei, "大妖精", "だいようせい", "霧の湖に住む妖精。チルノの世話を焼くことが多い。"),
		(CharType.Cirno, "チルノ", "ちるの", "冷気を操る氷の妖精。自分が最強だと信じて疑わない。"),
		(CharType.Meirin, "紅美鈴", "ほんめいりん", "紅魔館の門番。気を使う拳法の達人だが、よく居眠りする。"),
		(CharType.Koakuma, "小悪魔", "こあくま", "大図書館で司書をしている悪魔。いたずら好き。"),
		(CharType.Patchouli, "パチュリー・ノーレッジ", "ぱちゅりー・のーれっじ", "動かない大図書館。七曜の魔法を使いこなす魔女。"),
		(CharType.Sakuya, "十六夜咲夜", "いざよいさくや", "紅魔館のメイド長。時間を操り、ナイフを投げる。"),
		(CharType.Remilia, "レミリア・スカーレット", "れみりあ・すかーれっと", "紅魔館の主である吸血鬼。運命を操るという。"),
		(CharType.Frandre, "フランドール・スカーレット", "ふらんどーる・すかーれっと", "レミリアの妹。ありとあらゆるものを破壊する力を持つ。"),
		(CharType.Zako, "毛玉", "けだま", "どこにでも湧いてくる毛玉。"),
	};

	// ランクごと: コスト, HP, ATK, INT, RNG, SPD, 特技 (SkillType の頭文字), スペカ, 別のスペカ
	static readonly (CharType type, int rank, int cost, int hp, int atk, int intel, int rng, int spd, string skill, string speca, string alt)[] ranks =
	{
		(CharType.Reimu, 0, 20, 500, 8, 14, 5, 4, "回術", "夢想封印", null),
		(CharType.Reimu, 1, 24, 560, 9, 16, 5, 4, "回術治", "博麗大結界", null),
		(CharType.Reimu, 2, 28, 620, 10, 18, 5, 5, "回術狙", "妖怪退治のエキスパート", null),
		(CharType.Marisa, 0, 20, 440, 11, 12, 6, 5, "レダ", "マスタースパーク", null),
		(CharType.Marisa, 1, 24, 480, 12, 13, 6, 6, "レダバ", "スターダストレヴァリエ", null),
		(CharType.Marisa, 2, 28, 520, 13, 14, 7, 6, "レダバ", "借りてくぜっ", null),
		(CharType.Rumia, 0, 12, 420, 7, 8, 4, 4, "バ", "ナイトバード", null),
		(CharType.Daiyousei, 0, 10, 380, 5, 12, 5, 5, "治回", "大妖精の息吹", null),
		(CharType.Cirno, 0, 12, 400, 9, 5, 4, 5, "格バ", "アイシクルフォール", null),
		(CharType.Cirno, 1, 16, 450, 10, 6, 4, 5, "格バダ", "ソードフリーザー", "あたいったら最強ね"),
		(CharType.Meirin, 0, 16, 640, 10, 7, 3, 4, "格治", "気を使う程度の能力", null),
		(CharType.Meirin, 1, 20, 700, 11, 8, 3, 5, "格治ダ", "極彩颱風", null),
		(CharType.Koakuma, 0, 10, 400, 6, 11, 5, 4, "術回", "小悪魔の悪戯", null),
		(CharType.Patchouli, 0, 22, 360, 8, 22, 7, 2, "術レ", "賢者の石", null),
		(CharType.Patchouli, 1, 26, 400, 9, 25, 8, 2, "術レ狙", "ロイヤルフレア", null),
		(CharType.Sakuya, 0, 22, 480, 10, 13, 6, 6, "狙回", "夜霧の幻影殺人鬼", null),
		(CharType.Sakuya, 1, 25, 520, 11, 14, 6, 6, "狙回ダ", "メイドのたしなみ", null),
		(CharType.Sakuya, 2, 28, 560, 12, 16, 7, 7, "狙回ダ", "ザワールド", null),
		(CharType.Remilia, 0, 24, 600, 13, 14, 5, 6, "格ダ", "不夜城レッド", null),
		(CharType.Remilia, 1, 27, 650, 14, 15, 5, 6, "格ダ狙", "吸血鬼のカリスマ", null),
		(CharType.Remilia, 2, 30, 700, 15, 16, 6, 7, "格ダ狙回", "スピアザグングニル", null),
		(CharType.Frandre, 0, 26, 520, 16, 8, 4, 6, "格バ", "そして誰もいなくなるか", null),
		(CharType.Frandre, 1, 30, 560, 18, 9, 4, 6, "格バダ", "遊んでくれるの", null),
		(CharType.Zako, 0, 5, 300, 5, 5, 4, 4, "", "", null),
	};

	// スペカ: 効果 (SpecaEffects のメソッド名), 名前, コスト, 範囲 (形, 向き, offset, 幅/半径, 高さ/角度, 自由距離), 対象, 種類, 大技, 説明
	static readonly (string effect, string name, int cost, Form form, bool dir, float offset, float wr, float ha, float free, Filter filter, Effect type, bool super, string desc)[] cards =
	{
		("夢想封印", "霊符「夢想封印」", 4, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "しばらくの間、自分の攻撃力と知力が上がり、連射が速くなり、受けるダメージが減る。"),
		("博麗大結界", "結界「博麗大結界」", 5, Form.All, false, 0, 0, 0, 0, Filter.AllyOutpost, Effect.Buff, false, "味方の砦すべてに結界を張り、受けるダメージを大きく減らす。"),
		("妖怪退治のエキスパート", "「妖怪退治のエキスパート」", 6, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, true, "しばらくの間、攻撃力と回避率が上がり、射程内の敵すべてを攻撃する。"),
		("マスタースパーク", "恋符「マスタースパーク」", 6, Form.Square, true, 8, 3, 16, 0, Filter.EnemyPartyAndOutpost, Effect.Damage, true, "前方へ極太のレーザーを放ち、直線上の敵に大ダメージを与える。"),
		("スターダストレヴァリエ", "魔符「スターダストレヴァリエ」", 3, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "しばらくの間、移動速度が大きく上がり、ダッシュが暴走状態になる。"),
		("借りてくぜっ", "「借りてくぜっ」", 4, Form.Circle, true, 4, 3, 360, 3, Filter.EnemyParty, Effect.Debuff, false, "敵パーティのスペルカードをしばらく借りて使う。その間、攻撃力と移動速度も上がる。"),
		("ナイトバード", "夜符「ナイトバード」", 4, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "闇をまとってダメージを受けなくなり、近くの敵に噛みつく。その間は通常攻撃ができない。"),
		("大妖精の息吹", "癒符「大妖精の息吹」", 3, Form.Circle, false, 0, 6, 360, 0, Filter.AllyParty, Effect.Heal, false, "周りの味方パーティのライフを回復する。"),
		("アイシクルフォール", "氷符「アイシクルフォール」", 3, Form.Square, true, 5, 4, 8, 2, Filter.EnemyPartyAndSummon, Effect.Damage, false, "前方に氷柱を降らせ、範囲内の敵にダメージを与える。"),
		("ソードフリーザー", "氷符「ソードフリーザー」", 3, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "氷の剣で攻撃力が上がり、格闘で斬った敵を凍えさせて足を鈍らせる。"),
		("あたいったら最強ね", "「あたいったら最強ね」", 2, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, true, "攻撃力が大きく上がり、受けるダメージが半分になる。ただし効果が切れると倒れてしまう。"),
		("気を使う程度の能力", "「気を使う程度の能力」", 3, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Heal, false, "気を練って自分のパーティのライフを回復する。"),
		("極彩颱風", "彩符「極彩颱風」", 5, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, true, "しばらくの間、攻撃力が大きく上がり、ダッシュと格闘が暴走状態になる。"),
		("小悪魔の悪戯", "「小悪魔の悪戯」", 3, Form.Circle, true, 5, 3, 360, 3, Filter.EnemyParty, Effect.Debuff, false, "敵パーティにいたずらを仕掛け、しばらく混乱させる。"),
		("賢者の石", "火水木金土符「賢者の石」", 5, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "しばらくの間、攻撃力・知力・射程が大きく上がり、射程内の敵すべてを攻撃する。"),
		("ロイヤルフレア", "日符「ロイヤルフレア」", 7, Form.Circle, false, 0, 7, 360, 0, Filter.EnemyPartyAndOutpost, Effect.Damage, true, "小さな太陽で周りを焼き尽くし、範囲内の敵に大ダメージを与える。"),
		("ザワールド", "幻世「ザ・ワールド」", 6, Form.Circle, false, 0, 8, 360, 0, Filter.EnemyPartyAndSummon, Effect.Debuff, true, "時を止め、範囲内の敵をしばらく動けなくする。"),
		("夜霧の幻影殺人鬼", "「夜霧の幻影殺人鬼」", 4, Form.Square, true, 5, 3, 10, 2, Filter.EnemyPartyAndOutpost, Effect.Damage, false, "無数のナイフを投げつけ、敵にダメージを与える。敵の砦が射程内にあるときだけ使える。"),
		("メイドのたしなみ", "メイド秘技「メイドのたしなみ」", 4, Form.Circle, false, 0, 5, 360, 0, Filter.Self, Effect.Buff, false, "自分の周りに結界を張る。中の味方は攻撃力が上がって受けるダメージが減り、中の味方の砦は少しずつ回復する。"),
		("不夜城レッド", "紅符「不夜城レッド」", 5, Form.Cross, false, 0, 2, 14, 0, Filter.EnemyPartyAndSummon, Effect.Damage, false, "十字の紅い光を放ち、範囲内の敵にダメージを与える。しばらくの間、自分の能力が上がり、連射が速くなる。"),
		("吸血鬼のカリスマ", "「吸血鬼のカリスマ」", 5, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "しばらくの間、攻撃力が上がって連射が速くなり、与えたダメージの一部でライフを回復する。"),
		("スピアザグングニル", "神槍「スピア・ザ・グングニル」", 7, Form.Square, true, 10, 2, 20, 0, Filter.EnemyPartyAndOutpost, Effect.Damage, true, "前方へ神槍を投げ放ち、直線上の敵を貫いて大ダメージを与える。"),
		("そして誰もいなくなるか", "秘弾「そして誰もいなくなるか？」", 5, Form.None, false, 0, 0, 0, 0, Filter.Self, Effect.Buff, false, "しばらくの間、攻撃力・知力・射程・移動速度が大きく上がり、砦を早く落とす。ただし効果が切れると倒れてしまう。"),
		("遊んでくれるの", "「遊んでくれるの？」", 6, Form.Circle, false, 0, 6, 360, 0, Filter.EnemyParty, Effect.Debuff, true, "周りの敵パーティを挑発して自分を狙わせ、攻撃力が大きく上がり受けるダメージが減る。"),
		("", "なし", 12, Form.None, false, 0, 0, 0, 0, Filter.None, Effect.None, false, "スペルカードを持たない。"),
	};

	/// <summary>
	/// Cached under the name CharDB. If the cached DB's first speca prefab was destroyed, the same
	/// CharDB object is refilled in place.
	/// </summary>
	public static CharDB Get()
	{
		// Assets.Asset calls Fill only when the cache holds no live CharDB.
		var charDB = Assets.Asset<CharDB>("CharDB", Fill);
		// Engine.Reset でプレハブが壊れていたら作り直す
		if (!charDB.db[0].specaPrefab) Fill(charDB);
		return charDB;
	}

	/// <summary>
	/// PartyMenu の詳細画像 (Resources/CharDetail/shousai_*).
	/// </summary>
	public static void RegisterResources()
	{
		// Each row registers one blank texture under its detailTexturePath. Rows that share a path
		// also share a single cached texture.
		foreach (var status in Get().db)
			Engine.RegisterResource(status.detailTexturePath, Assets.Blank(status.detailTexturePath));
	}

	/// <summary>
	/// Replaces db wholesale. Face icons and speca prefabs are taken from the cache by name, or
	/// rebuilt if they were destroyed.
	/// </summary>
	static void Fill(CharDB charDB)
	{
		// Rows follow the ranks table, so Reimu rank 0 is db[0], the entry Get checks for a
		// destroyed prefab.
		charDB.db = ranks.Select(r =>
		{
			// Name, ruby and flavor are shared by every rank of a type. First throws if a type in
			// ranks is missing from people.
			var p = people.First(o => o.type == r.type);
			// The asset name is the lowercased type plus the rank; Cirno rank 1 gives cirno1, and
			// face_cirno1 for its icon.
			var asset = r.type.ToString().ToLower() + r.rank;
			// specaPrefabAlt stays null when the rank has no alternate card; in the table, only
			// Cirno rank 1 has one.
			return new CharStatus
			{
				charID = new CharID(r.type, r.rank),
				assetName = asset,
				charName = p.name,
				charRuby = p.ruby,
				detailFlavorText = p.flavor,
				cost = r.cost,
				HP = r.hp,
				ATK = r.atk,
				INT = r.intel,
				RNG = r.rng,
				SPD = r.spd,
				skill = Skills(r.skill),
				faceIcon = Assets.Blank("face_" + asset),
				specaPrefab = Speca(r.speca),
				specaPrefabAlt = r.alt == null ? null : Speca(r.alt),
			};
		}).ToArray();
	}

	/// <summary>
	/// 特技の頭文字 ("回術" など) を SkillType のビットマスクにする.
	/// </summary>
	static int Skills(string letters)
	{
		// Each SkillType value is tested once, so a letter repeated in the string is not counted
		// twice, while two types sharing a first character both match. An empty string, as for
		// Zako, matches nothing and gives 0.
		return Enum.GetValues(typeof(SkillType)).Cast<SkillType>()
			.Where(t => letters.IndexOf(t.ToString()[0]) >= 0)
			.Sum(t => SkillBase.SkillMask(t));
	}

	/// <summary>
	/// The card is looked up by its effect key, and First throws if a ranks entry names an effect
	/// missing from cards.
	/// </summary>
	static SpecaBehaviour Speca(string effect)
	{
		// Zako's empty speca key finds the last card, なし, with cost 12 and no effect.
		var c = cards.First(o => o.effect == effect);
		// The prefab is named after the display name, so two cards sharing a display name would
		// share one cached prefab.
		return Assets.Prefab("Speca " + c.name, go =>
		{
			var s = go.AddComponent<SpecaBehaviour>();
			s.specaName = c.name;
			s.specaDesc = c.desc;
			s.specaEffect = c.effect;
			s.cost = c.cost;
			// Trace for マスタースパーク: Square, directional, offset 8, width_radius 3, height_angle 16,
			// freeRange 0.
			s.area = new SpecaBehaviour.SpecaArea { form = c.form, directional = c.dir, offset = c.offset, width_radius = c.wr, height_angle = c.ha, freeRange = c.free };
			s.filter = c.filter;
			s.effectType = c.type;
			s.isSuperSpell = c.super;
		}).GetComponent<SpecaBehaviour>();
	}
}
