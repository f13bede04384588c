/*
 * A freeze whose removal detaches its effect and stops its particles instead of destroying the
 * effect.
 */
using UnityEngine;

public sealed class DebuffRaiunKyokugyo : DebuffFreeze
{
	GameObject fx;

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		base.OnDestroy();
		if(fx)
		{
			victimParty.RemoveFx(fx);
			fx.GetComponentInChildren<ParticleSystem>().Stop();
		}
	}
}
