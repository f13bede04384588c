using System.Collections;
using System.Linq;
using UnityEngine;

public class AIStrategyOffense : AIStrategy
{
	/// <summary>
	/// Each pass sends every free ally after the nearest visible enemy, or to siege the nearest
	/// enemy outpost when none is visible; endangered allies retreat to heal on higher difficulty.
	/// </summary>
	IEnumerator Start()
	{
		while (true){
			foreach (var p in aiman.allies.Where(p => !p.isDead)){
				var t = tactics[p];
				if (aiman.difficulty > 2 && aiman.IsDanger(p)){
					if (!(t is AITacticsHeal) || !t)
						tactics[p] = AITactics.Execute<AITacticsHeal>(aiman, p);
					continue;
				}
				if (t && (t is AITacticsKill || t is AITacticsHeal))
					continue;

				var enemy = p.otherParties.Where(o => o.party.teamID != aiman.teamID && o.party.IsSelectable(aiman.teamID))
					.Select(o => o.party).FirstOrDefault();
				if (enemy != null){
					var tk = AITactics.Execute<AITacticsKill>(aiman, p);
					tk.target = enemy;
					tactics[p] = tk;
				}
				else if (!p.isSieging && !p.GetComponent<AIStateSiege>()){
					var outpost = batman.AllOutposts(1 - aiman.teamID).Where(o => o.isAlive)
						.OrderBy(o => (o.position - p.position).sqrMagnitude).FirstOrDefault();
					if (outpost){
						if (t) Destroy(t);
						tactics[p] = null;
						AIState.Execute<AIStateSiege>(aiman, p).target = outpost;
					}
				}
			}

			yield return StartCoroutine(BattleTime.WaitForSeconds(2f / aiman.difficulty));
		}
	}
}
