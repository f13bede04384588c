using UnityEngine;

public sealed partial class SkillMelee
{
	/// <summary>
	/// Runs on every peer after a hit: spends the charge, shows the hit effect on the target and
	/// tells the listeners (only the controlling side subscribes).
	/// </summary>
	[RPC]
	private void AttachMeleeEffect(int actorID)
	{
		Exhaust();
		var target = BattleManager.instance.GetBattleActorByID(actorID) as PartyBehaviour;
		if (!target)
			return;
		if (fxPrefab)
			target.CreateFxInstance(fxPrefab);
		if (onAttack != null)
			onAttack(target);
	}
}
