using System.Linq;
using UnityEngine;

/// <summary>
/// Area buff of the maid's silent cage spell card
/// </summary>
public sealed class BuffMaidBoundary : BuffRitualBoundary
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		if (caster.isUnderControl) {
			// Apply the modesty effect to the caster
			victim.AddBuff<BuffMaidsModesty>(victimParty);
		}
	}

	// When it comes to once a second
	protected sealed override void OnAction()
	{
		// Heal allied outposts inside the cage
		foreach (var op in batman.AllOutposts(victim.teamID).Where(o => o.isAlive && (o.position - victim.position).sqrMagnitude <= amount))
			op.Heal(null, 3, false);

		// Allies inside the cage get the modesty effect
		foreach (var other in victimParty.otherParties.Where(o => !o.party.isDead && o.party.teamID == victim.teamID)) {
			var buff = other.party.GetComponent<BuffMaidsModesty>();
			// amount is compared against a squared distance, so it is a squared radius: a radius
			// of 5 means amount 25.
			if (other.sqrDistance <= amount && other.party.isAlive) {
				// valid
				if (!buff)
					other.party.AddBuff<BuffMaidsModesty>(victimParty);
			} else {
				// Discard (no buff) or dismiss buff
				if (buff)
					other.party.DismissBuff<BuffMaidsModesty>(buff);
			}
		}
	}

	protected sealed override void OnDestroy()
	{
		// This process is terminated if the manager does not exist
		if (!BattleManager.exists)
			return;

		// Only the controlling client adds and removes modesty, so other clients do not apply it a
		// second time.
		if (caster.isUnderControl) {
			// Clear the modesty effect from all allied parties
			foreach (var o in victimParty.otherParties.Where(o => o.party.teamID == victim.teamID).Select(o => o.party)) {
				var buff = o.GetComponent<BuffMaidsModesty>();
				if (buff)
					o.DismissBuff<BuffMaidsModesty>(buff);
			}
			var buff1 = victim.GetComponent<BuffMaidsModesty>();
			if (buff1)
				victim.DismissBuff<BuffMaidsModesty>(buff1);
		}

		// Base cleanup runs last so the border effect stays until the buffs are removed.
		base.OnDestroy();
	}
}
