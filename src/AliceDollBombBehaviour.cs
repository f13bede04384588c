/*
 * A summoned bomb that walks toward an enemy and explodes when it gets there. Every two seconds
 * the controlling side picks the first selectable party of another team in otherParties, or the
 * opposing home base outpost if there is none. It sends that choice through the SetTarget RPC so
 * every peer steers toward the same actor. On death, while the game is still running and this side
 * controls the bomb, each living actor in range is damaged or killed, and the summoner's skill
 * cooldown is then cleared.
 */
using System.Linq;
using UnityEngine;
using JALDADOR;

public sealed class AliceDollBombBehaviour : CreatureBehaviour
{
	public override Vector3 forward => transform.forward;
	private BattleActor target = null;
	public Material[] teamMaterials;
	public GameObject countDownPrefab;

	private const float SearchInterval = 2f;
	private float nextSearchTime;

	protected override void OnInitialize()
	{
		// teamMaterials holds body materials at indices 0 and 1 and death-particle materials at 2
		// and 3, chosen by team.
		charRenderer.material = teamMaterials[teamID];
		deadParticlePrefab.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material = teamMaterials[2 + teamID];

		nextSearchTime = BattleTime.time;

		var countDown = NGUITools.AddChild(batman.hud.gameObject, countDownPrefab).GetComponent<CreatureCountDown>();
		countDown.Initialize(this);

		// Damage is fixed at spawn from the summoner's INT; with INT 30 this gives 550 + 50 = 600
		// for parties and 50 + 15 = 65 for outposts.
		var partyDamage = Mathf.FloorToInt(550 + summoner.status.INT * 5 / 3);
		var outpostDamage = Mathf.FloorToInt(50 + summoner.status.INT / 2);
		// The range is squared once so the blast test can compare against sqrMagnitude without a
		// square root.
		var sqrBombRange = Mathf.Pow(status.RNG, 2);

		onDead += (attacker) =>
		{
			if (!batman.isGameOver && isUnderControl)
			{
				// Actors are not filtered by team, so allies inside the radius are hit too.
				foreach (var actor in batman.allActors.Where(a => a.isAlive && (a.position - position).sqrMagnitude <= sqrBombRange))
				{
					if (actor is PartyBehaviour)
					{
						actor.Damage(this, partyDamage, false);
					}
					else if (actor is OutpostBehaviour)
					{
						actor.Damage(this, outpostDamage, false);
					}
					else
					{
						actor.Die(this);
					}
				}
			}

			// The cooldown reset runs even after game over or on a peer that does not control the
			// bomb.
			summonerChar.speca.SetCooldownTime(0f);
		};
	}

	protected override void OnUpdate()
	{
		if (target)
		{
			var targetPos = target.position;
			var pos = transform.position;
			var towardVector = targetPos - pos;
			var sqrDistance = towardVector.sqrMagnitude;

			// Inside 1 unit the controlling side detonates; the return skips movement and the
			// target search for this frame.
			if (sqrDistance < 1f)
			{
				if (isUnderControl && !BattleTime.isPaused)
				{
					Die(null);
				}

				return;
			}
			else if (!dontMove)
			{
				var yuureisen = GetComponent<DebuffYuureisen>();

				if (yuureisen)
				{
					// The position is clamped, so the vector and distance are recomputed to match
					// it.
					yuureisen.ClampInRange(ref targetPos);
					towardVector = targetPos - pos;
					sqrDistance = towardVector.sqrMagnitude;
				}

				var distance = Mathf.Sqrt(sqrDistance);
				// The step is capped so the bomb never closes past 0.5 units from the target; at
				// distance 4, moveSpeed 2 and deltaTime 0.1, t = min(0.875, 0.05) = 0.05, which
				// moves it 0.2 units.
				var t = Mathf.Min(1f - 0.5f / distance, status.moveSpeed / distance * BattleTime.deltaTime);
				transform.position = Vector3.Lerp(pos, targetPos, t);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(towardVector), BattleTime.deltaTime * TurnSpeed);
			}
		}

		if (isUnderControl && BattleTime.time >= nextSearchTime)
		{
			// Advancing by the interval instead of from the current time keeps searches on a
			// steady two-second schedule.
			nextSearchTime += SearchInterval;

			var nearestTarget = otherParties.
				Where(o => o.party.teamID != teamID && o.party.IsSelectable(teamID)).
				Select(o => o.party).
				FirstOrDefault() as BattleActor;

			if (nearestTarget == null)
			{
				// 1 - teamID picks the other team's outposts, which assumes team IDs 0 and 1.
				nearestTarget = batman.outposts[1 - teamID, OutpostBehaviour.HomebaseID];
			}

			if (nearestTarget != target)
			{
				// The RPC is sent only when the choice changes, to avoid resending the same
				// target.
				NetworkUtility.RPC<int>(this, RPCMode.All, SetTarget, nearestTarget.actorID);
			}
		}
	}

	[RPC]
	private void SetTarget(int actorID)
	{
		target = batman.GetBattleActorByID(actorID);
	}
}
