/*
 * Gives the caster a melee skill while this sneak buff lasts, and on the controlling side it waits
 * for that skill's first attack. When that attack hits a living target, the target is stunned for
 * longer the longer the caster stayed hidden, and the buff then dismisses itself.
 */
using UnityEngine;


public sealed class AmayoNoKaidan : BuffSneak {
	private float startTime;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		caster.AddSkill<SkillMelee>(1);
		if(caster.isUnderControl) {
			caster.meleeSkill.onAttack += OnAttack;
		}
		caster.meleeSkill.Ready();
		startTime = BattleTime.time;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		caster.RemoveSkill<SkillMelee>();
		// RemoveSkill runs first, so the handler is detached only if a melee skill is still
		// present afterwards.
		if(caster.isUnderControl && caster.meleeSkill) {
			caster.meleeSkill.onAttack -= OnAttack;
		}
		base.OnDestroy();
	}
	
	private void OnAttack(PartyBehaviour target) {
		if(!target.isAlive) {
			return;
		}
		caster.meleeSkill.onAttack -= OnAttack;
		float hiddenTime = BattleTime.time-startTime;
		// The last argument is 5 plus one for every full two seconds hidden, so 7.4 seconds hidden
		// gives 5+3 = 8.
		target.AddBuff<DebuffStun>(caster,0,5+Mathf.FloorToInt(hiddenTime/2));
		caster.DismissBuff<AmayoNoKaidan>(this);
	}
}
