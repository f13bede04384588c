/*
 * Creates the skill database asset on first load: one Skill per SkillType value in enum order,
 * each with its description and blank icons, one large and two small ones of 32×32.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// 特技データベース (SkillDB): SkillType の並びで 1 つずつ.
/// </summary>
public static class SkillDBAsset
{
	/// <summary>
	/// Indexed by (int)SkillType, so the order must match the enum, and a missing entry throws
	/// IndexOutOfRangeException.
	/// </summary>
	static readonly string[] descriptions =
	{
		"移動中、一定時間ごとに短い距離を素早く駆け抜ける。", // ダッシュ
		"力を溜めて、前方の敵を貫くレーザーを放つ。", // レーザー
		"すぐそばの敵に格闘で攻撃する。", // 格闘
		"通常攻撃が前方の射程内にいる他の敵にも当たる。", // バラマキ
		"敵の攻撃を一定の確率でギリギリでかわす。", // 回避
		"楽器を奏で、味方に演奏の効果を与える。", // 奏者
		"その場に留まっているとライフが回復する。", // 治癒
		"通常攻撃が一定の確率でクリティカルになる。", // 狙撃
		"パワースポットを速く制圧する。レベル2では制圧した状態を保つ。", // 術式
	};

	public static SkillDB Get()
	{
		return Assets.Asset<SkillDB>("SkillDB", db => db.db = Enum.GetValues(typeof(SkillType)).Cast<SkillType>()
			.Select(t => new Skill
			{
				description = descriptions[(int)t],
				largeIcon = Assets.Blank("skill_" + t + "_L"),
				smallIcon1 = Assets.Blank("skill_" + t + "_1", 32, 32),
				smallIcon2 = Assets.Blank("skill_" + t + "_2", 32, 32),
			}).ToArray());
	}
}
