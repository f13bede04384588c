/*
 * A freeze that deals 60 damage with no source every 1.5 seconds. It ticks only when the caster is
 * under control.
 */
using UnityEngine;

public sealed class DebuffGionSama : DebuffFreeze
{
	const float AttackInterval = 1.5f;

	GameObject fx;
	/// <summary>
	/// This starts at zero, so the first hit lands on the very first update.
	/// </summary>
	float nextAttackTime;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		if(caster.isUnderControl) onUpdate += OnUpdate;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		base.OnDestroy();
		if(fx) Destroy(fx);
	}

	void OnUpdate()
	{
		if(BattleTime.time < nextAttackTime) return;
		nextAttackTime = BattleTime.time + AttackInterval;
		victim.Damage(null, 60, false);
	}
}
