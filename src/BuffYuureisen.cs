/*
 * A bind whose removal lowers damageAbsorb by 75 and destroys its effect object.
 */
using UnityEngine;

public sealed class BuffYuureisen : DebuffBind
{
	GameObject fx;

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.damageAbsorb -= 75;
		base.OnDestroy();
		if(fx) Destroy(fx);
	}
}
