using UnityEngine;

/// <summary>
/// Area buff of Sizuha's spell card
/// </summary>
public sealed class BuffSizuhaBoundary : BuffRitualBoundary
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		if (caster.isUnderControl) {
			// Apply the effect to the caster
			victim.AddBuff<BuffSizuha>(victimParty);
		}
	}

	// When it comes to once a second
	protected sealed override void OnAction()
	{
		// Check if the barrier is established once a second
		foreach (var other in victimParty.otherParties) {
			// amount is a squared radius; parties out of range or dead lose the effect on the next
			// one-second tick.
			if (other.sqrDistance <= amount && other.party.isAlive)
				ApplyBuff<BuffSizuha, DebuffSizuha>(other.party);
			else
				ClearBuff<BuffSizuha, DebuffSizuha>(other.party);
		}
	}

	protected sealed override void OnDestroy()
	{
		// This process is terminated if the manager does not exist
		if (!BattleManager.exists)
			return;

		// Cleanup mirrors OnInitialize: only the controlling client removes what it added.
		if (caster.isUnderControl) {
			foreach (var other in victimParty.otherParties) {
				ClearBuff<BuffSizuha, DebuffSizuha>(other.party);
			}

			var buff = victim.GetComponent<BuffSizuha>();
			if (buff)
				victim.DismissBuff<BuffSizuha>(buff);
		}

		base.OnDestroy();
	}
}
