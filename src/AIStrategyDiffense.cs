/*
 * Runs a defensive team AI loop that reassigns per-party tactics every 2 / difficulty battle
 * seconds, so difficulty 2 gives one pass per second. A threatened own outpost takes priority and
 * gets one more defending party per pass. Otherwise the first selectable enemy whose offense line
 * exceeds 1 gets a kill assignment from a nearby idle or spot-keeping ally. The other living
 * allies leave kill duty once they pass that line and fall back to healing or keeping a power
 * spot. Each new tactic is written into tactics, which FindDangerOutpost reads to count defenders.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIStrategyDiffense : AIStrategy
{
	IEnumerator Start()
	{
		while (true){
			var dangerOutpost = FindDangerOutpost();

			if (dangerOutpost != null){
				var t = dangerOutpost.otherParties.FirstOrDefault(op => {
					return !op.party.isDead && op.party.teamID == aiman.teamID && !(tactics[op.party] is AITacticsDefense);
				});
				if (t.party != null){
					var td = AITactics.Execute<AITacticsDefense>(aiman, t.party);
					td.target = dangerOutpost;
					tactics[t.party] = td;
				}
			}
			else{
				var target = aiman.enemies.FirstOrDefault(p => {
					return AIManager.GetOffenseLine(p.teamID, p.position.x) > 1f && p.IsSelectable(aiman.teamID);
				});
				if (target != null){
					var best = target.otherParties.FirstOrDefault(op => {
						// The Unity bool test treats a missing or destroyed tactic as idle.
						return !op.party.isDead && op.party.teamID == aiman.teamID && (!tactics[op.party] || tactics[op.party] is AITacticsKeepPowerSpot);
					});
					if (best.party != null){
						var bt = tactics[best.party];
						if (!(bt is AITacticsKill) || ((AITacticsKill)bt).target != target){
							var tk = AITactics.Execute<AITacticsKill>(aiman, best.party);
							tk.target = target;
							tactics[best.party] = tk;
							// After a kill assignment the loop runs again on the next frame
							// instead of waiting.
							yield return null;
							continue;
						}
					}
				}

				foreach (var ally in aiman.allies.Where(p => {
					return !p.isDead;
				})){
					var t = tactics[ally];
					if (t is AITacticsKill){
						if(AIManager.GetOffenseLine(ally.teamID, ally.position.x) > 1f){
							// Destroy is deferred, so t still counts as live below and the ally is
							// only reassigned on a later pass.
							Destroy(t);
						}
					}
					if (!t || t is AITacticsKeepPowerSpot){
						if (aiman.difficulty > 2 && aiman.IsDanger(ally)){
							var th = AITactics.Execute<AITacticsHeal>(aiman, ally);
							tactics[ally] = th;
						}
						else if (!(t is AITacticsKeepPowerSpot)){
							var tk = AITactics.Execute<AITacticsKeepPowerSpot>(aiman, ally);
							tactics[ally] = tk;
						}
					}
				}
			}

			yield return StartCoroutine(BattleTime.WaitForSeconds(2f / aiman.difficulty));
		}
	}

	/// <summary>
	/// Returns the first living own outpost where enemies moving to siege outnumber the defenders
	/// assigned to it. Returns null as soon as the siegers at one outpost outnumber the living
	/// allies.
	/// </summary>
	OutpostBehaviour FindDangerOutpost()
	{
		int livingAllyCount = aiman.allies.Count(p => { return !p.isDead; });

		foreach (var outpost in batman.AllOutposts(aiman.teamID).Where(o => { return o.isAlive; })){
			var siegeCount = 0;
			foreach (var enemy in aiman.enemies.Where(p => { return p.isAlive; })){
				if (IsMovingToSiege(enemy, outpost)){
					++siegeCount;

					if (siegeCount > livingAllyCount){
						return null;
					}

					var defCount = aiman.allies.Count(p => { return tactics[p] is AITacticsDefense && ((AITacticsDefense)tactics[p]).target == outpost; });
					if (siegeCount > defCount){
						return outpost;
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// An enemy counts as heading for the outpost when it sieges it, is in its range, follows it
	/// with an offense line above -3, or moves to within 5 units of it with an offense line above
	/// 2.
	/// </summary>
	bool IsMovingToSiege(PartyBehaviour party, OutpostBehaviour outpost)
	{
		if (party.isSieging && party.followState.target == outpost){
			return true;
		}

		if (outpost.IsInRange(party)){
			return true;
		}

		var offense = AIManager.GetOffenseLine(party.teamID, party.position.x);
		if (party.followState && party.followState.target == outpost && offense > -3f){
			return true;
		}

		if (party.moveState){
			if ((outpost.position - party.moveState.destination).sqrMagnitude < 5f*5f && offense > 2f){
				return true;
			}
		}

		return false;
	}
}
