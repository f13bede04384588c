using UnityEngine;

/// <summary>
/// Area buff of the cold snap spell card
/// </summary>
public sealed class BuffColdsnapBoundary : BuffRitualBoundary
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		if (caster.isUnderControl) {
			// Apply the effect to the caster
			victim.AddBuff<BuffColdsnap>(victimParty);
		}
	}

	// When it comes to once a second
	protected sealed override void OnAction()
	{
		// Check if the barrier is established once a second
		foreach (var other in victimParty.otherParties) {
			// Each second a party in range gains its side's effect and one out of range or dead
			// loses it, so leaving the area ends it within a second.
			if (other.sqrDistance <= amount && other.party.isAlive)
				ApplyBuff<BuffColdsnap, DebuffColdsnap>(other.party);
			else
				ClearBuff<BuffColdsnap, DebuffColdsnap>(other.party);
		}
	}

	protected sealed override void OnDestroy()
	{
		// This process is terminated if the manager does not exist
		if (!BattleManager.exists)
			return;

		// Only the controlling side clears, matching OnInitialize where only it added the effects.
		if (caster.isUnderControl) {
			foreach (var other in victimParty.otherParties) {
				ClearBuff<BuffColdsnap, DebuffColdsnap>(other.party);
			}

			var buff = victim.GetComponent<BuffColdsnap>();
			if (buff)
				victim.DismissBuff<BuffColdsnap>(buff);
		}

		base.OnDestroy();
	}
}
