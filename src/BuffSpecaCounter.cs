/*
 * Counter buffs answer whether a spell card shot sets off the counter. Both concrete counters
 * ignore the card and the invoker and compare the squared distance against amount. On destroy, any
 * attached effect is removed from the party and destroyed.
 */
using UnityEngine;

/// <summary>
/// Counter buff to the shot point area
/// </summary>
public abstract class BuffSpecaCounter : BuffBase
{
	/// <summary>
	/// sqrDistance is squared, so the threshold in amount is a squared radius as well.
	/// </summary>
	public abstract bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance);
}

/// <summary>
/// Keine's counter buff
/// </summary>
public sealed class BuffSpecaCounterKeine : BuffSpecaCounter
{
	private GameObject fx;

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		if (fx) {
			victimParty.RemoveFx(fx);
			Destroy(fx);
		}
	}

	public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance)
	{
		// The test is strict: with amount 25, a distance of 4.9 triggers and a distance of 5 does
		// not.
		return sqrDistance < amount;
	}
}

/// <summary>
/// Satori's counter buff
/// </summary>
public sealed class BuffSpecaCounterSatori : BuffSpecaCounter
{
	GameObject fx;

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		if (fx) {
			victimParty.RemoveFx(fx);
			Destroy(fx);
		}
	}

	public override bool Invoke(SpecaBehaviour speca, PartyBehaviour invoker, float sqrDistance)
	{
		return sqrDistance < amount;
	}
}
