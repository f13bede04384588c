/*
 * Defines strengthening buffs built on UberBuff. Each OnInitialize calls the base first, adds
 * fixed or amount-based bonuses to the victim's status or party, and calls NotifyStatusUpdate.
 * Each OnDestroy undoes the same changes before calling the base. Removal recomputes every value
 * from amount and the constants, so amount must not change while the buff is active. Some buffs
 * also add skills, toggle Rampage, hook party events or kill the victim on expiry.
 */
using UnityEngine;

public sealed class BuffMusouFuuin : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		// amount/10 is integer division. With amount 200, ATK and INT each gain 20,
		// fireIntervalRate is multiplied by 1 - 42*0.01 = 0.58, and damageAbsorb gains 60
		// (200*3/10).
		victim.status.extraATK += amount / 10;
		victim.status.extraINT += amount / 10;
		// The multiplier rises with amount. It stays below 1 only while amount/10 is under 62, and
		// it equals 1 at 62.
		victim.status.fireIntervalRate *= 1f - (62 - amount / 10) * 0.01f;
		victim.status.damageAbsorb += amount * 3 / 10;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		// When no BattleManager exists, the whole teardown is skipped, including the base call.
		if(!BattleManager.exists) return;
		victim.status.extraATK -= amount / 10;
		victim.status.extraINT -= amount / 10;
		// Dividing by the same recomputed factor restores the rate exactly, even if other
		// multipliers were applied in between.
		victim.status.fireIntervalRate /= 1f - (62 - amount / 10) * 0.01f;
		victim.status.damageAbsorb -= amount * 3 / 10;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffStarDust : UberBuff
{
	/// <summary>
	/// This array is copied from the caster's character during initialization. StartFx reads
	/// element 1, so StartFx works only after OnInitialize has run.
	/// </summary>
	GameObject[] specaFx;
	GameObject fx;

	/// <summary>
	/// Spawns a copy of the caster's second spell-card effect and attaches it to the victim's
	/// party. The instance is kept in fx so that StopFx or OnDestroy can detach it later.
	/// </summary>
	public void StartFx()
	{
		fx = Instantiate(specaFx[1]);
		victimParty.AddFx(fx, false);
	}

	public void StopFx()
	{
		victimParty.RemoveFx(fx);
		// The particles are left to finish and remove themselves instead of being destroyed at
		// once.
		fx.AddComponent<AutoDestroyParticle>();
		fx = null;
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		specaFx = casterChar.specaFx;
		victim.status.extraSPD += 4;
		victim.NotifyStatusUpdate();
		// The dash skill is optional here, so Rampage is toggled only when the party has one.
		if(victimParty.dashSkill) victimParty.dashSkill.Rampage(true);
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		if(victimParty.dashSkill) victimParty.dashSkill.Rampage(false);
		victim.status.extraSPD -= 4;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
		// An effect that is still attached at removal gets detached. A living victim lets it fade
		// out, while a dead victim has it destroyed immediately.
		if(fx)
		{
			victimParty.RemoveFx(fx);
			if(victim.isAlive)
				fx.AddComponent<AutoDestroyParticle>();
			else Destroy(fx);
		}
	}
}

public sealed class BuffSaikyou : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK += amount;
		victim.status.damageAbsorb += 50;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraATK -= amount;
		victim.status.damageAbsorb -= 50;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
		// Expiry is lethal once the bonuses are removed. This happens only when the caster is
		// under control, and it is skipped if the victim is already dead or the buff was
		// dispelled.
		if(caster.isUnderControl && !victim.isDead && !isDispeled)
			victim.Die();
	}
}

public sealed class BuffSwordFreezer : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK += 8;
		victimParty.AddSkill<SkillMelee>(1);
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraATK -= 8;
		victimParty.RemoveSkill<SkillMelee>();
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffGokusai : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK += 20;
		victim.status.damageAbsorb += 25;
		victim.NotifyStatusUpdate();
		victimParty.AddSkill<SkillDash>(1);
		// Unlike meleeSkill, dashSkill is used without a check, so it must already be set by the
		// AddSkill<SkillDash> call just above.
		victimParty.dashSkill.Rampage(true);
		if(victimParty.meleeSkill) victimParty.meleeSkill.Rampage(true);
		victimParty.meleeDamageBonus += 25;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// Teardown runs in reverse order, so Rampage is switched off before the dash skill is
		// removed.
		victimParty.meleeDamageBonus -= 25;
		if(victimParty.meleeSkill) victimParty.meleeSkill.Rampage(false);
		victimParty.dashSkill.Rampage(false);
		victimParty.RemoveSkill<SkillDash>();
		victim.status.extraATK -= 20;
		victim.status.damageAbsorb -= 25;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffMaidsModesty : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK += 12;
		victim.status.damageAbsorb += 20;
		victim.NotifyStatusUpdate();
		victimParty.regeneration += 25;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victimParty.regeneration -= 25;
		victim.status.extraATK -= 12;
		victim.status.damageAbsorb -= 20;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffCharisma : UberBuff
{
	/// <summary>
	/// Heals the attacking party by a third of the damage dealt, with a minimum of 1. For example,
	/// 10 damage heals 3, and 2 damage heals 1 because 2/3 is 0 in integer division.
	/// </summary>
	void OnAttack(PartyBehaviour attacker, PartyBehaviour target, int damage, bool crit)
	{
		attacker.Heal(caster, Mathf.Max(1, damage / 3), false);
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK += 12;
		// Shortens the fire interval to 60%. OnDestroy divides by 0.6, which undoes only this
		// change.
		victim.status.fireIntervalRate *= 0.6f;
		victim.NotifyStatusUpdate();
		victimParty.onAttack += OnAttack;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraATK -= 12;
		victim.status.fireIntervalRate /= 0.6f;
		victim.NotifyStatusUpdate();
		victimParty.onAttack -= OnAttack;
		base.OnDestroy();
	}
}
