using UnityEngine;

/// <summary>
/// Ink-dyed spell card buff
/// </summary>
public sealed class BuffSumizome : UberBuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		// ATK, damage absorption and fire rate rise
		victim.status.extraATK += 14;
		victim.status.damageAbsorb += 33;
		// A rate of 0.6 shortens the interval between shots; OnDestroy divides by it to restore
		// the value.
		victim.status.fireIntervalRate *= 0.6f;

		victimParty.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		// Status change cancellation
		victim.status.extraATK -= 14;
		victim.status.damageAbsorb -= 33;
		// Dividing undoes the multiply exactly even when other effects also scaled the rate
		// meanwhile.
		victim.status.fireIntervalRate /= 0.6f;

		victimParty.NotifyStatusUpdate();

		base.OnDestroy();
	}
}
