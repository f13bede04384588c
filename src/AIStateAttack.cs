/*
 * Chases an enemy party until the party's attack state targets it or it is no longer selectable,
 * then removes itself. A sieging target is reached through what it follows, and Follow is reissued
 * only on a target change.
 */
using UnityEngine;
using System.Collections;

public class AIStateAttack : AIState
{
	public PartyBehaviour
		target;

	IEnumerator Start()
	{
		while (party.isAttacking)
			yield return null;
		while (target.IsSelectable(party.teamID) &&
			   (!party.attackState || party.attackState.target != target))
		{
			if (party.isControllable)
			{
				BattleActor actualTarget = target;
				if (target.isSieging && target.followState && target.followState.target)
					actualTarget = target.followState.target;
				if (!party.followState || party.followState.target != actualTarget)
					party.Follow(actualTarget);
			}
			yield return null;
		}
		Destroy(this);
	}	
}
