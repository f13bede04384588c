/*
 * Moves a party until it is out of base and within about 0.32 units of destination (squared 0.1),
 * reissuing MoveTo only when needed.
 */
using UnityEngine;
using System.Collections;

public class AIStateMoveTo : AIState
{
	public Vector3
		destination;

	IEnumerator Start()
	{
		while (party.isInBase || (party.position - destination).sqrMagnitude > 0.1f)
		{
			if (party.isControllable)
			{
				if (party.isInBase && !party.isExiting || !party.moveState || party.moveState.destination != destination)
					party.MoveTo(destination);
			}
			yield return null;
		}
		Destroy(this);
	}	
}
