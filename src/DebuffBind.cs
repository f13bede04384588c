/*
 * An immobilizing debuff that also clears the moving animation flag on each BattleChar under the
 * victim and plays the bind effect.
 */
using UnityEngine;

public class DebuffBind : DebuffDontMove
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		foreach(var child in victim.GetComponentsInChildren<BattleChar>())
		{
			child.mainAnimator.SetBool("moving", false);
		}
		victimParty.bindFx.Play();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// The bind effect is shared, so it stops only after the last DebuffBind on the victim is
		// gone.
		if(!IsExistOther<DebuffBind>())
			victimParty.bindFx.Stop();
		base.OnDestroy();
	}
}
