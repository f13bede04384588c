/*
 * Three buffs that each give the victim's party one skill for as long as the buff lives. The skill
 * is added on initialize and removed on destroy.
 */
using UnityEngine;

/// <summary>Melee attack capability buff</summary>
public sealed class BuffSkillMelee : BuffBase
{
	protected override void OnInitialize()
	{
		// The level is clamped to 1..2, so an amount of 0 gives 1 and an amount of 5 gives 2.
		victimParty.AddSkill<SkillMelee>(Mathf.Clamp(amount, 1, 2));
	}

	protected override void OnDestroy()
	{
		// Removal is skipped once the battle manager is gone.
		if (!BattleManager.exists)
			return;

		victimParty.RemoveSkill<SkillMelee>();
	}
}

/// <summary>Quick skill buff</summary>
public sealed class BuffSkillDash : BuffBase
{
	protected override void OnInitialize()
	{
		victimParty.AddSkill<SkillDash>(Mathf.Clamp(amount, 1, 2));
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victimParty.RemoveSkill<SkillDash>();
	}
}

/// <summary>Laser attack capability buff</summary>
public sealed class BuffSkillLaser : BuffBase
{
	protected override void OnInitialize()
	{
		victimParty.AddSkill<SkillLaser>(Mathf.Clamp(amount, 1, 2));
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victimParty.RemoveSkill<SkillLaser>();
	}
}
