/*
 * Makes an AI party cast one spell card and then removes itself. Start waits an optional delay and
 * brings the caster to the lead. It then polls at random 0.5 to 1.5 second intervals until the
 * party is alive, is not freezing, is ready to cast, has enough shared power for the caster's
 * cost, and CatchSpecaTarget approves a cast. CatchSpecaTarget fills the targets, direction and
 * distance fields, IsEffective and IsMemberToSmall judge them, and the final FireSpellCard call
 * uses them as they are. When a target is set, the state quits without casting once that target
 * dies or 10 battle seconds pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AIStateSpeca : AIState
{
	/// <summary>
	/// Battle seconds to wait before the first attempt; zero or less skips the wait.
	/// </summary>
	public float delay;
	public int casterIndex;
	public SpecaBehaviour speca;
	/// <summary>
	/// Optional focus target: it bounds the polling loop, and IsMemberToSmall accepts a small
	/// target set that contains it.
	/// </summary>
	public BattleActor target;
	public bool isEventSpeca;

	IEnumerator Start()
	{
		if (delay > 0f){
			yield return StartCoroutine(BattleTime.WaitForSeconds(delay));
		}

		if (party.currentLeaderIndex != casterIndex){
			party.ChangeLeader();
		}
		var casterChar = party.GetCharByIndex(casterIndex);

		// The deadline is only checked while a target is set; without one the loop polls until a
		// cast is approved.
		var endTime = BattleTime.time + 10f;

		while (true){
			if (target != null){
				if (!target.isAlive || BattleTime.time > endTime){
					Destroy(this);
					yield break;
				}
			}

			if (party.isAlive && !party.isFreezing && party.isSpecaReady && aiman.specaPowerRemain >= casterChar.specaCost){
				if (CatchSpecaTarget()){
					break;
				}
			}

			yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
		}

		// Power is spent once, and only after a cast is approved.
		aiman.specaPowerRemain -= casterChar.specaCost;
		// Checked again because the leader can change while the loop polls.
		if (party.currentLeaderIndex != casterIndex){
			party.ChangeLeader();
		}
		batman.FireSpellCard(party, casterIndex, targets, direction * Vector3.forward, distance);

		Destroy(this);
	}

	/// <summary>
	/// Returns true when a cast should happen now. It first aims with the party's own rotation and
	/// forward at a default range of 5, then handles each filter. For party filters where nothing
	/// worthwhile is hit, it re-aims at the nearest party of enemyID and tries once more.
	/// </summary>
	bool CatchSpecaTarget()
	{
		direction = speca.GetCurrentDir(
			party.teamID, party.rotation, party.forward, 1f
		);
		distance = speca.GetCurrentRange(5f);
		// Assumes team ids 0 and 1: team 0 gives 1, team 1 gives 0.
		var enemyID = 1 - party.teamID;

		switch (speca.filter){
			case SpecaBehaviour.FilterType.None:
				if (speca.effectType == SpecaBehaviour.EffectType.Summon){
					return true;
				}
				break;
			case SpecaBehaviour.FilterType.Self:
				if (speca.effectType == SpecaBehaviour.EffectType.Buff){
					// A self buff needs at least 300 current HP.
					if (party.currentHP < 300){
						return false;
					}

					targets = new[] { party };
					return true;
				}
				else if (speca.effectType == SpecaBehaviour.EffectType.Heal){
					// Self heal only at or below 60% HP, e.g. 600 of a 1000 maximum.
					if (party.currentHP > party.maxHP * 0.6f){
						return false;
					}

					targets = new[] { party };
					return true;
				}
				else if (speca.effectType == SpecaBehaviour.EffectType.Music){
					targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
					return IsEffective();
				}

				break;
			case SpecaBehaviour.FilterType.AllyOutpost:
				targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
				return IsEffective();

			case SpecaBehaviour.FilterType.All:
			case SpecaBehaviour.FilterType.EnemyParty:
			case SpecaBehaviour.FilterType.EnemyInBase:
			case SpecaBehaviour.FilterType.EnemyPartyAndSummon:
			case SpecaBehaviour.FilterType.EnemyPartyAndOutpost:
			case SpecaBehaviour.FilterType.DeadEnemy:
				targets = speca.FilterSpecaTargets(party, batman.allActors, direction, distance);
				if (targets.Length > 0 && IsEffective()){
					return true;
				}
				else{
					var nearest = FindNearest(enemyID);
					if (nearest.party != null){
						var delta = nearest.party.position - party.position;
						var distance = delta.magnitude;
						// Two parties at nearly the same spot give no usable direction.
						if (distance < 0.01f){
							return false;
						}
						direction = speca.GetCurrentDir(
							party.teamID, party.rotation, delta, distance
						);
						// The local distance hides the field, so the field is written through
						// this.
						this.distance = speca.GetCurrentRange(distance);

						targets = speca.FilterSpecaTargets(party, batman.allActors, direction, this.distance);
						if (targets.Length > 0){
							return IsEffective();
						}
					}
				}
				
				return false;
			case SpecaBehaviour.FilterType.AllyParty:
			case SpecaBehaviour.FilterType.AllyInBase:
			case SpecaBehaviour.FilterType.AllyPartyAndSummon:
			case SpecaBehaviour.FilterType.AllyPartyAndOutpost:
			case SpecaBehaviour.FilterType.DeadAlly:
				// Ally filters reuse the branch above, with the fallback aimed at the nearest
				// party of the own team.
				enemyID = party.teamID;
				goto case SpecaBehaviour.FilterType.All;
			default:
				Debug.LogWarning("Unknown speca filter: " + speca.filter + " " + speca.specaName);
				return false;
		}

		// Reached by None and Self filters whose effect type has no case above.
		Debug.LogWarning("Unknown spellcatd: " + speca.specaName);
		return false;
	}

	/// <summary>
	/// Decides by effect type whether the current targets make the cast worthwhile.
	/// </summary>
	bool IsEffective()
	{
		switch (speca.effectType){
			case SpecaBehaviour.EffectType.Buff:
				if (speca.filter == SpecaBehaviour.FilterType.AllyOutpost){
					foreach (var target in targets){
						// An outpost buff only counts when one of the targets has an enemy party
						// sieging it.
						if (target.otherParties.Any(o => { return o.party.teamID != party.teamID && o.party.isSieging; })){
							return true;
						}
					}
					return false;
				}

				goto case SpecaBehaviour.EffectType.Debuff;

			case SpecaBehaviour.EffectType.Debuff:
				if (IsMemberToSmall()){
					return false;
				}
				else{
					var weakCount = 0;
					foreach (var target in targets){
						if (target.currentHP < 200){
							++weakCount;
						}
					}
					// Integer halving: with 3 targets, 3 / 2 is 1, so 2 weak targets block the
					// cast.
					if (weakCount > targets.Length / 2){
						return false;
					}

					return true;
				}
			
			case SpecaBehaviour.EffectType.Damage:
				if (IsMemberToSmall()){
					return false;
				}
				else{
					return true;
				}
			
			case SpecaBehaviour.EffectType.Heal:
				if (IsMemberToSmall()){
					return false;
				}
				else{
					var strongCount = 0;
					foreach (var target in targets){
						if (target.hpRatio > 0.8f){
							++strongCount;
						}
					}
					// The heal is skipped when more than half the targets are above 80% HP.
					if (strongCount > targets.Length / 2){
						return false;
					}

					return true;
				}
			
			case SpecaBehaviour.EffectType.Dispel:
				var buffCount = 0;
				foreach (var target in targets){
					buffCount += target.GetComponents<BuffBase>().Count();
				}
				// Needs at least as many buff components in total as there are targets, e.g. 3 for
				// 3 targets.
				if (buffCount < targets.Length){
					return false;
				}

				return true;
			
			case SpecaBehaviour.EffectType.Purify:
				var debuffCount = 0;
				foreach (var target in targets){
					debuffCount += target.GetComponents<DebuffBase>().Count();
				}
				if (debuffCount < targets.Length){
					return false;
				}

				return true;
			
			case SpecaBehaviour.EffectType.Summon:
				return true;
			
			case SpecaBehaviour.EffectType.Revive:
				var removeCount = 0;
				foreach (PartyBehaviour target in targets.Cast<PartyBehaviour>()){
					if (target.repopTimeRemain <= 3){
						++removeCount;
					}
				}
				// A single target, or a set where every target has a repopTimeRemain of 3 or less,
				// does not justify the cast.
				if (targets.Length == 1 || removeCount >= targets.Length){
					return false;
				}

				return true;

			case SpecaBehaviour.EffectType.Music:
				var musicTimer = MusicTimer.Find(party.teamID);
				// Below level 2 at least 2 targets are needed; above level 0 the cast is also
				// refused while the timer exceeds a random whole number from 2 to 4.
				if (musicTimer.level < 2 && targets.Length < 2){
					return false;
				}
				else if (musicTimer.level > 0 && musicTimer.timer > Random.Range(2, 5)){
					return false;
				}

				return true;
			
			default:
				Debug.LogWarning("Unknown scepa effect: " + speca.effectType + " " + speca.specaName);
				return false;
		}
	}

	/// <summary>
	/// Returns true when an area would hit too few targets to be worth it. Event scenario 1 chapter
	/// 2, random-target cards and target sets that hold the focus target are never judged too
	/// small.
	/// </summary>
	bool IsMemberToSmall()
	{
		if (EventManager.exists && EventManager.instance.scenarioID == 1 && EventManager.instance.chapterID == 2){
			return false;
		}

		if (speca.isRandomTarget){
			return false;
		}

		if (target != null && targets.Contains(target)){
			return false;
		}

		switch (speca.area.form){
			case SpecaBehaviour.SpecaArea.Form.None:
			case SpecaBehaviour.SpecaArea.Form.All:
			case SpecaBehaviour.SpecaArea.Form.Cross:
				return targets.Length < 2;

			case SpecaBehaviour.SpecaArea.Form.Square:
				// Only a square wider or taller than 7 needs two targets.
				return (speca.area.width_radius > 7f || speca.area.height_angle > 7f) && targets.Length < 2;
			
			case SpecaBehaviour.SpecaArea.Form.Circle:
				return speca.area.width_radius > 8f && speca.area.height_angle > 180f && targets.Length < 2;
			
			case SpecaBehaviour.SpecaArea.Form.Torus:
				// The band width is radius minus offset; e.g. radius 9 and offset 3 give 6, which
				// needs two targets.
				return speca.area.width_radius - speca.area.offset > 5f && targets.Length < 2;
			
			case SpecaBehaviour.SpecaArea.Form.AllySide:
			case SpecaBehaviour.SpecaArea.Form.EnemySide:
			case SpecaBehaviour.SpecaArea.Form.BattleField:
				// Side or field areas with filter All need 4 targets, so 3 is too few; other
				// filters need 2.
				return (speca.filter == SpecaBehaviour.FilterType.All && targets.Length < 4) || targets.Length < 2;
			
			default:
				Debug.LogWarning("Unknown speca area: " + speca.area.form + " " + speca.specaName);
				return false;
		}
	}

	/// <summary>
	/// Starts empty rather than null, so Length and Contains work before the first fill.
	/// </summary>
	BattleActor[] targets = new BattleActor[0];
	Quaternion direction;
	float distance;
}
