/*
 * A trap that caches the opposing team's parties at setup, runs its per-frame logic only on the
 * controlling side, and destroys itself on death.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class NueTrapBehaviour : TrapObjectBehaviour
{
	private PartyBehaviour[] otherParties;
	
	protected override void OnInitialize()
	{
		otherParties = BattleManager.instance.AllParties(1 - summoner.teamID).ToArray();
	}
	
	protected override void OnUpdate()
	{
		if (!isUnderControl)
			return;
		
		foreach (PartyBehaviour p in otherParties) {
		}
	}
	
	protected override IEnumerator DieCoroutine()
	{
		Destroy(gameObject);
		yield break;
	}
}
