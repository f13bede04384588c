using UnityEngine;
using System.Collections;

/// <summary>
/// Holds the power spot: moves onto it and shoots enemies that come into range.
/// </summary>
public class AITacticsKeepPowerSpot : AITactics
{
	IEnumerator Start()
	{
		while (!party.isDead) {
			if (!isBusy) {
				var enemy = FindEnemyInRange(Mathf.Pow(party.status.attackRange, 2f));
				var spot = aiman.powerSpot;
				if (enemy) {
					Order<AIStateAttack>().target = enemy;
					OrderSpellCard(enemy);
				}
				else if (spot && (party.isInBase || (spot.transform.position - party.position).sqrMagnitude > PowerSpotBehaviour.SqrRange))
					Order<AIStateMoveTo>().destination = Vector3.Scale(spot.transform.position, new Vector3(1f, 0f, 1f));
				else
					Order<AIStateWait>().time = 1f;
			}
			yield return null;
		}
		Destroy(this);
	}
}
