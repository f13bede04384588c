/*
 * Works out a dash target only while the party is under control, then replays the dash on every
 * peer through an RPC. Dash takes its direction from the party's move destination or follow
 * target. It scales that direction to the attack range plus a level bonus, clamps it into the
 * field and sends the point's x and z with a speed to DashRP. DashRP exhausts the skill and adds a
 * BattleCharDash to the leader root, and also to the fellow root when that character is active.
 * Only the leader's component is kept in state, which isDashing reports.
 */
using UnityEngine;
using JALDADOR;

[SkillType(SkillType.ダッシュ)]
public sealed class SkillDash : ActiveSkill
{
	private float extraRange;
	private float dashSpeed;
	private BattleCharDash state;

	public SkillDash() { }

	protected override float chargeMax {
		// Example: level 2 gives 24 - 12 = 12 and level 3 gives 6, while rampage gives 4 at any
		// level.
		get { return isRampage ? 4 : 24 - 6 * level; }
	}

	protected override void ChangeLevel(int newLevel)
	{
		extraRange = newLevel > 1 ? 2 : 0;
		dashSpeed  = 10 + 4 * newLevel;
	}

	public bool isDashing {
		get { return state; }
	}

	public void Dash()
	{
		if (!party.isUnderControl)
			return;
		if (!isReady || !party.isAlive || !party.isControllable || !party.isMovable || !party.isMoving)
			return;
		Vector3 movedir = Vector3.zero;
		if (party.moveState) {
			movedir = party.moveState.destination - party.position;
		} else if (party.followState) {
			movedir = (party.followState.target.position - party.position) * 0.9f;
		} else {
			return;
		}
		float mlen = movedir.magnitude;
		if (Mathf.Approximately(0f, mlen))
			return;
		float range = (party.status.attackRange + extraRange) * (isRampage ? 1.25f : 1f);
		// The direction is scaled to unit length, then to range: attackRange 3 at level 2 with
		// rampage gives (3 + 2) * 1.25 = 6.25.
		Vector3 each_distance = movedir / mlen * range;
		BattleManager.ClampInField(party.position, ref each_distance);
		Vector3 dest_point = party.position + each_distance;
		// The dash speed is never below the party's move speed plus one.
		float dspeed = Mathf.Max(party.status.moveSpeed + 1f, dashSpeed);
		NetworkUtility.RPC(this, RPCMode.All, DashRP, dest_point.x, dest_point.z, dspeed);
	}

	[RPC]
	private void DashRP(float x, float z, float speed)
	{
		Exhaust();
		var destination = new Vector3(x, 0f, z);
		Vector3 each_distance = destination - party.position;
		Quaternion dir = Quaternion.LookRotation(each_distance);
		if (party.fellowChar.gameObject.activeInHierarchy) {
			Vector3 fcdest = party.fellowCharRoot.transform.position + each_distance;
			party.fellowCharRoot.transform.rotation = dir;
			party.fellowCharRoot.AddComponent<BattleCharDash>().Initialize(fcdest, speed, false);
		}
		party.leaderCharRoot.transform.rotation = dir;
		state = party.leaderCharRoot.AddComponent<BattleCharDash>();
		state.Initialize(destination, speed, true);
	}
}
