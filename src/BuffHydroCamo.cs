/*
 * Sneak buff whose melee damage bonus starts at 100 and grows by 20 per second of battle time. On
 * the controlling side, the first melee attack or a reveal ends it. When it ends that way or
 * expires, and the holder is not dead, the caster gets BuffHydroCamoUp with a level based on the
 * growth. The special-skill cooldown is also set to 20.
 */
using UnityEngine;


public sealed class BuffHydroCamo : BuffSneak {
	private float exactBonus;
	private int bonus;
	private bool endByMySelf;
	private const int BoostStart = 100;
	private const int BoostParSec = 20;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		exactBonus = bonus = BoostStart;
		caster.meleeDamageBonus += bonus;
		if(caster.meleeSkill) {
			if(caster.isUnderControl) {
				caster.meleeSkill.onAttack += OnAttack;
			}
			caster.meleeSkill.Ready();
		}
		if(caster.isUnderControl) {
			caster.onReveal += OnReveal;
		}
		onUpdate += OnUpdate;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		// Removes exactly the whole amount that was added, so the fraction still held in
		// exactBonus is never applied.
		caster.meleeDamageBonus -= bonus;
		if(caster.meleeSkill) {
			caster.meleeSkill.onAttack -= OnAttack;
		}
		caster.onReveal -= OnReveal;
		base.OnDestroy();
		if(caster.isUnderControl) {
			// Skipped when the holder is dead, or when the buff was dispelled from outside rather
			// than ending through its own handlers.
			if(!victim.isDead && (!isDispeled || this.endByMySelf)) {
				int duration = BoostParSec;
				// The level is the growth in steps of 20. For example, three seconds hidden gives
				// 100+60 = 160, and (160-100)/20 = 3.
				caster.AddBuff<BuffHydroCamoUp>(caster,(bonus-BoostStart)/20,duration);
				this.casterChar.speca.SetCooldownTime(duration);
			}
		}
	}
	
	private void OnAttack(PartyBehaviour target) {
		caster.meleeSkill.onAttack -= OnAttack;
		this.endByMySelf = true;
		caster.DismissBuff<BuffHydroCamo>(this);
	}
	
	private void OnReveal() {
		caster.onReveal -= OnReveal;
		this.endByMySelf = true;
		caster.DismissBuff<BuffHydroCamo>(this);
	}
	
	private void OnUpdate() {
		float time = BattleTime.deltaTime;
		// The fraction is kept in exactBonus, so the whole bonus only goes up in integer steps.
		exactBonus += time*BoostParSec;
		int wholeBonus = Mathf.FloorToInt(exactBonus);
		if(wholeBonus > bonus) {
			caster.meleeDamageBonus += wholeBonus-bonus;
			bonus = wholeBonus;
		}
	}
}
