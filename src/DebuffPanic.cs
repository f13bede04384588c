/*
 * Panic: flags the party's auto-attack, taunts the party onto itself and shows fear. Every 3
 * seconds it moves the party to a random point near the victim, clamped to the field.
 */
using UnityEngine;

public sealed class DebuffPanic : DebuffTaunt
{
	const int MoveRange = 10;
	const float UpdateInterval = 3f;

	float nextUpdateTime;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victimParty.autoAttack.isPanic = true;
		victimParty.BeginTaunt(victim);
		victimParty.fearFx.Play();
		// Set to the current time, so the first random move happens on the first update.
		nextUpdateTime = BattleTime.time;
		onUpdate += OnUpdate;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victimParty.autoAttack.isPanic = false;
		if(!IsExistOther<DebuffModoribashi>())
			victimParty.fearFx.Stop();
		base.OnDestroy();
	}

	void OnUpdate()
	{
		if(BattleTime.time < nextUpdateTime) return;
		nextUpdateTime = BattleTime.time + UpdateInterval;
		// Integer Random.Range excludes its maximum, so each horizontal offset runs from -10 to 9.
		Vector3 destination = victim.position + new Vector3(Random.Range(-MoveRange, MoveRange), 0f, Random.Range(-MoveRange, MoveRange));
		BattleManager.ClampInField(ref destination);
		victimParty.MoveTo(destination);
	}
}
