/*
 * A base-barring debuff whose removal adds 50 damageAbsorb and detaches and destroys its effect.
 */
using UnityEngine;

public sealed class DebuffYakujinSama : DebuffDontEnterBase
{
	GameObject fx;

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.damageAbsorb += 50;
		base.OnDestroy();
		if(fx) {victimParty.RemoveFx(fx); Destroy(fx);}
	}
}
