/*
 * Lowers the victim's ATK and INT by 6, its range by 2 and its speed by 3. Removal restores the
 * same amounts.
 */
using UnityEngine;

public sealed class DebuffThirdEye : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraATK -= 6;
		victim.status.extraINT -= 6;
		victim.status.extraRNG -= 2;
		victim.status.extraSPD -= 3;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraATK += 6;
		victim.status.extraINT += 6;
		victim.status.extraRNG += 2;
		victim.status.extraSPD += 3;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}
