/*
 * Lowers the victim's ATK and INT by 5 and its range and speed by 1. Removal restores the same
 * amounts before the base call.
 */
using UnityEngine;

public sealed class DebuffKoishiHeart : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK -= 5;
		victim.status.extraINT -= 5;
		--victim.status.extraRNG;
		--victim.status.extraSPD;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraATK += 5;
		victim.status.extraINT += 5;
		++victim.status.extraRNG;
		++victim.status.extraSPD;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}
