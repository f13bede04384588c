/*
 * A freeze that also plays the party's stun effect.
 */
using UnityEngine;

public class DebuffStun : DebuffFreeze
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victimParty.stunFx.Play();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// The stun effect stays while another stun remains or while the leader still has a
		// BattleCharKnockBack component.
		if(!IsExistOther<DebuffStun>() && !victimParty.leaderChar.GetComponent<BattleCharKnockBack>())
			victimParty.stunFx.Stop();
		base.OnDestroy();
	}
}
