/*
 * Sends a party to its nearest own outpost until HP reaches goal or full while regeneration is not
 * negative, then removes itself. After death it waits for HP to recover the same way instead.
 * BeginEnterBase is reissued only when the followed target differs.
 */
using UnityEngine;
using System.Collections;

public class AIStateHealInBase : AIState
{
	public int
		goal;

	IEnumerator Start()
	{
		while (party.isAlive)
		{
			if (party.regeneration >= 0)
			{
				if (party.currentHP >= goal || party.hpRatio >= 1f)
				{
					Destroy(this);
					yield break;
				}
			}
			if (party.isControllable)
			{
				// ダメージ中は安全なBaseに向かう
				int nearestOutpostID = party.FindNearestOutpostID(party.position, party.teamID);
				OutpostBehaviour nearestOutpost = batman.outposts[party.teamID, nearestOutpostID];
				if (!party.followState || party.followState.target != nearestOutpost)
					party.BeginEnterBase(nearestOutpost);
			}
			yield return null;
		}
		while (party.currentHP < goal && party.hpRatio < 1f)
			yield return null;
		Destroy(this);
	}	
}
