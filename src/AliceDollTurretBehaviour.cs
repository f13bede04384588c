/*
 * A summoned turret that, on its controlling side, looks for the first selectable enemy party
 * within attack range once every attackInterval. It sends that party through the Attack RPC, then
 * waits out the particle delay plus the bullet's travel time before it deals damage. Between shots
 * it rotates toward the target, leading it by the target's recent movement. A static per-team
 * count of live turrets sets the summoner's skill cooldown: short while the count is below
 * capacity, and cleared when the last turret dies.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using JALDADOR;

public sealed class AliceDollTurretBehaviour : CreatureBehaviour
{
	public override Vector3 forward => transform.forward;
	private BattleActor target = null;
	public Material[] teamMaterials;
	public int capacity;
	public float attackInterval;
	public ParticleSystem attackRangeIndicator;
	public ParticleSystem turret;

	private float nextAttackTime;

	private float sqrAttackRange;
	private float invBulletSpeed;
	private Vector3 lastTargetPos;
	private float sqrDistance;

	/// <summary>
	/// Shared by every turret of a team and kept across battles until ResetCount zeroes both
	/// entries.
	/// </summary>
	private static int[] liveCount = new int[BattleManager.TeamSize];

	public static void ResetCount() => liveCount[0] = liveCount[1] = 0;

	protected override void OnInitialize()
	{
		charRenderer.material = teamMaterials[teamID];
		deadParticlePrefab.transform.GetChild(0).GetComponent<ParticleSystemRenderer>().material = teamMaterials[2 + teamID];

		nextAttackTime = BattleTime.time;

		attackRangeIndicator.startColor = teamColor;
		sqrAttackRange = Mathf.Pow(status.attackRange, 2);

		invBulletSpeed = 1f / turret.startSpeed;
		turret.startColor = teamColor;

		liveCount[teamID]++;

		// The count has already been incremented; with capacity 3, the first two turrets give a 1
		// second cooldown and the third uses timeRemain.
		var cooldown = (liveCount[teamID] < capacity) ? 1f : timeRemain;
		summonerChar.speca.SetCooldownTime(cooldown);

		onDead += (attacker) =>
		{
			liveCount[teamID]--;

			if (liveCount[teamID] <= 0)
			{
				// Clamped so an extra decrement cannot leave a negative count.
				liveCount[teamID] = 0;
				summonerChar.speca.SetCooldownTime(0f);
			}
		};
	}

	protected override void OnUpdate()
	{
		if (target && target.IsSelectable(teamID))
		{
			var towardVector = target.position - transform.position;
			sqrDistance = towardVector.sqrMagnitude;

			if (sqrDistance > 0.01f)
			{
				// The lead grows with squared distance: at distance 5, projection is 0.25, so the
				// aim is offset by a quarter of the target's per-second velocity.
				var projection = sqrDistance * 0.01f;
				var predict = (target.position - lastTargetPos) / BattleTime.deltaTime * projection;
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(towardVector + predict), BattleTime.deltaTime * TurnSpeed);
			}

			// Stored every frame so the next frame can estimate velocity from the change in
			// position.
			lastTargetPos = target.position;
		}

		if (BattleTime.time < nextAttackTime)
		{
			return;
		}

		nextAttackTime = BattleTime.time + attackInterval;
		// The target is cleared at each attack tick, so aiming stops unless a new target is found.
		target = null;

		if (!isUnderControl)
		{
			return;
		}

		var possibleTarget = otherParties.
			Where(o => o.party.teamID != teamID && o.party.IsSelectable(teamID) && o.sqrDistance <= sqrAttackRange).
			Select(o => o.party).
			FirstOrDefault();

		if (possibleTarget)
		{
			NetworkUtility.RPC<int>(this, RPCMode.All, Attack, possibleTarget.actorID);
			StartCoroutine(AttackCoroutine());
		}
	}

	[RPC]
	private void Attack(int actorID)
	{
		target = batman.GetBattleActorByID(actorID);
		lastTargetPos = target.position;
		turret.Play();
	}

	private IEnumerator AttackCoroutine()
	{
		var delay = turret.startDelay;
		var time = BattleTime.time;

		// The wait re-measures distance each frame; with startDelay 0.2, startSpeed 20 and
		// distance 10 it lasts 0.2 + 0.05 * 10 = 0.7 seconds.
		while (BattleTime.time - time < delay + invBulletSpeed * (target.position - transform.position).magnitude)
		{
			yield return null;
		}

		// sqrDistance is the last value set in OnUpdate, and the hit allows 3 units of slack
		// beyond attackRange.
		if (target.IsSelectable(teamID) && sqrDistance < Mathf.Pow(status.attackRange + 3f, 2))
		{
			var debuff = target.GetComponent<BuffZombieFairy>();

			if (debuff)
			{
				// A target carrying this buff has it triggered instead of taking damage.
				debuff.Invoke(this);
			}
			else
			{
				target.Damage(this, status.ATK, false);
			}
		}
	}
}
