/*
 * A freeze: it immobilizes the victim, marks it as freezing, and makes its exclusive battle states
 * exit.
 */
using UnityEngine;

public abstract class DebuffFreeze : DebuffDontMove
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.isFreezing = true;
		foreach(var child in victim.GetComponentsInChildren<ExclusiveBattleCharState>())
		{
			// Siege states are exempt from this and keep running while the victim is frozen.
			if(!(child is BattleCharSiege))
				child.ExitState();
		}
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// Only the last DebuffFreeze clears isFreezing. The base class handles dontMove.
		if(!IsExistOther<DebuffFreeze>())
			victim.isFreezing = false;
		base.OnDestroy();
	}
}
