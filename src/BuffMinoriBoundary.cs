using UnityEngine;

/// <summary>
/// Area buff of Minori's spell card
/// </summary>
public sealed class BuffMinoriBoundary : BuffRitualBoundary
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		if (caster.isUnderControl) {
			// Apply the effect to the caster
			victim.AddBuff<BuffMinori>(victimParty);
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
				ApplyBuff<BuffMinori, DebuffMinori>(other.party);
			else
				ClearBuff<BuffMinori, DebuffMinori>(other.party);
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
				ClearBuff<BuffMinori, DebuffMinori>(other.party);
			}

			var buff = victim.GetComponent<BuffMinori>();
			if (buff)
				victim.DismissBuff<BuffMinori>(buff);
		}

		base.OnDestroy();
	}
}
