/*
 * Each frame while the guarded outpost lives and the party is alive, an idle party attacks a
 * nearby enemy or walks back to the outpost. When the loop ends, the component destroys itself.
 */
using UnityEngine;
using System.Linq;
using System.Collections;

/// <summary>
/// Guards one own outpost: attacks enemies near it, otherwise returns to its ring.
/// </summary>
public class AITacticsDefense : AITactics
{
	public OutpostBehaviour target;

	IEnumerator Start()
	{
		while (target && target.isAlive && !party.isDead) {
			if (!isBusy) {
				// Four times a squared size is the square of twice that size, so enemies are
				// picked up at double the reach of the return test below.
				var enemy = target.otherParties.Where(o => o.party.teamID != party.teamID && o.party.IsSelectable(party.teamID)
					&& o.sqrDistance <= target.sqrOuterRingSize * 4f).Select(o => o.party).FirstOrDefault();
				if (enemy) {
					Order<AIStateAttack>().target = enemy;
					OrderSpellCard(enemy);
				}
				else if ((target.position - party.position).sqrMagnitude > target.sqrOuterRingSize || party.isInBase)
					Order<AIStateMoveTo>().destination = Vector3.Scale(target.position, new Vector3(1f, 0f, 1f));
			}
			yield return null;
		}
		Destroy(this);
	}
}
