/*
 * Provides a clamp that keeps destinations within 10 units of the caster, and dismisses itself
 * when the party enters base.
 */
using UnityEngine;

public sealed class DebuffYuureisen : Debuff
{
	const float areaSize = 10f;
	const float sqrAreaSize = 100f;

	/// <summary>
	/// Points inside the radius are left unchanged. Points farther out are pulled back toward the
	/// caster to 9.9 units, just inside the limit.
	/// </summary>
	public void ClampInRange(ref Vector3 destination)
	{
		Vector3 diff = (destination - caster.position);
		if(diff.sqrMagnitude < sqrAreaSize) return;
		destination = caster.position + diff.normalized * areaSize * 0.99f;
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victimParty.onEnterBase += Dismiss;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victimParty.onEnterBase -= Dismiss;
		base.OnDestroy();
	}
}
