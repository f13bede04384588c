/*
 * Keeps ordering a siege on an outpost until the party starts sieging, giving up if the outpost
 * becomes unselectable, then waits for the siege to end.
 */
using UnityEngine;
using System.Collections;

public class AIStateSiege : AIState
{
	public OutpostBehaviour target;

	IEnumerator Start()
	{
		while (!party.isSieging)
		{
			if (!target.IsSelectable(party.teamID))
			{
				Destroy(this);
				yield break;
			}

			if (party.isControllable)
			{
				if (!party.followState || party.followState.target != target)
					party.BeginSiege(target);
			}

			yield return null;
		}
		while (party.isSieging)
			yield return null;
		Destroy(this);
	}	
}
