/*
 * A freeze that deals amount damage every 1.5 seconds. It ticks only when the caster is under
 * control.
 */
using UnityEngine;

public sealed class DebuffHeianNightmare : DebuffFreeze
{
	const float AttackInterval = 1.5f;

	float nextAttackTime;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		if(caster.isUnderControl) onUpdate += OnUpdate;
		// The first hit is delayed by one full interval. For example, if set up at time 10, damage
		// falls at 11.5, 13, and so on.
		nextAttackTime = BattleTime.time + AttackInterval;
	}

	void OnUpdate()
	{
		if(BattleTime.time < nextAttackTime) return;
		nextAttackTime = BattleTime.time + AttackInterval;
		victim.Damage(null, amount, false);
	}
}
