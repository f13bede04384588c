/*
 * Runs a hold-to-charge laser in which Charge must keep being called while held, because OnUpdate
 * clears needCharge on each pass. The first call either places three chakram traps when
 * BuffIronRing is present, or starts the charge on all peers through BeginChargeLaser. While the
 * charge is held, power grows with frame time, twice as fast in rampage. Shoot fires when power
 * reaches MaxPower, or on release once MinPower was reached; otherwise the release ends the charge
 * everywhere. Shoot splits damage evenly over the enemies inside a rectangle ahead of the party.
 */
using System.Linq;
using UnityEngine;
using JALDADOR;

[SkillType(SkillType.レーザー)]
public sealed partial class SkillLaser : ActiveSkill
{
    /// <summary>
    /// This rectangle sits in the aim's local x/z frame: 4 wide and centred on the party, reaching
    /// from 1 behind it to 10 ahead.
    /// </summary>
    static readonly Rect DamageArea = new Rect(-2f, -1f, 4f, 11f);
	private BattleCharLaser state;
	private float baseDamage;
	private Quaternion rotation;
	private bool needCharge;
	private float power;
	private const float MinPower = 1.25f, MaxPower = 4.25f;
	private const int chakramFxID = 1;
	private const float chakramTime = 6f;

	public SkillLaser() { }

	protected override float chargeMax {
		get { return isRampage ? 3 : 35 - 10 * level; }
	}

	protected override void ChangeLevel(int newLevel)
	{
		baseDamage = 30 + 30 * newLevel;
	}

	public bool isCharging {
		get { return state; }
	}

	public void Charge(Quaternion rotation)
	{
		if (!party.isUnderControl)
			return;
		if (!isReady || !party.isAlive || !party.isControllable)
			return;
		this.rotation = rotation;
		needCharge = true;
		if (state || !party.isAttackable)
			return;
		var iron = party.GetComponent<BuffIronRing>();
		if (iron) {
			needCharge = false;
			int index = party.GetCharIndex(iron.casterChar);
			for (int i = -1; i < 2; ++i) {
				Quaternion place = rotation * Quaternion.Euler(0f, 45 * i, 0f);
				Vector3 pos = party.position + place * Vector3.forward * 2f;
				if (NetworkManager.isOnline)
					party.InstantiateTrapObjectOverNetwork(index, chakramFxID, pos, place, chakramTime);
				else {
					var fx = Utils.Instantiate<TrapObjectBehaviour>(iron.casterChar.specaFx[chakramFxID], pos, place);
					fx.Initialize(party, index, chakramTime);
				}
			}
			NetworkUtility.RPC(this, RPCMode.All, ShootChakram);
		} else {
			NetworkUtility.RPC(this, RPCMode.All, BeginChargeLaser, rotation);
		}
	}

	[RPC]
	private void BeginChargeLaser(Quaternion rotation)
	{
		power = 0f;
		state = party.leaderCharRoot.AddComponent<BattleCharLaser>();
		state.Initialize(rotation);
	}

	protected override void OnUpdate()
	{
		if (!party.isUnderControl)
			return;
		if (!state)
			return;
		if (needCharge) {
			needCharge = false;
			float dp = BattleTime.deltaTime;
			if (isRampage)
				dp *= 2f;
			power = Mathf.Clamp(power + dp, 0f, MaxPower);
			if (power >= MaxPower) {
				Shoot();
			} else if (state.laserSight) {
				// Ratio is 1 at MinPower, so the sight reaches its full length of 10 at a third of
				// MinPower, and its width grows from 2 to 8.8 at MaxPower.
				float ratio = power / MinPower;
				float width = 2f + 2f * ratio;
				state.laserSight.SetPosition(0, new Vector3(0f, 0f, Mathf.Min(10f, 30f * ratio)));
				state.laserSight.startWidth = state.laserSight.endWidth = width;
				state.laserSight.transform.rotation = rotation;
			}
		} else if (power >= MinPower && party.isAlive && party.isControllable) {
			Shoot();
		} else {
			NetworkUtility.RPC(this, RPCMode.All, EndChargeLaser);
		}
	}

	private void Shoot()
	{
		// This maps power from MinPower to MaxPower, a span of 3, onto 0 to 1; for example, power
		// 2.75 gives 0.5.
		float percent = Mathf.Min(3f, power - MinPower) / 3f;
		var onbasira = party.GetComponent<BuffOnbasira>() != null;
		if (onbasira)
			NetworkUtility.RPC<float>(this, RPCMode.All, ShootOnbasira, rotation.eulerAngles.y);
		else
			NetworkUtility.RPC<float>(this, RPCMode.All, ShootLaser, rotation.eulerAngles.y);
		Quaternion inv = Quaternion.Inverse(rotation);
		Vector3 pivot  = party.position;
		// Each other party is rotated into the aim frame by the inverse rotation, so the
		// axis-aligned DamageArea test works for any aim direction.
		var targets = party.otherParties.Select(o => new { o, relpos = inv * (o.party.position - pivot) })
						.Where(a => a.o.party.isAlive && a.o.party.teamID != party.teamID &&
									DamageArea.Contains(new Vector2(a.relpos.x, a.relpos.z)))
						.Select(a => a.o.party);
		int count = targets.Count();
		if (count <= 0)
			return;
		// Example: baseDamage 90 at level 2, INT 20, percent 0.5, no rampage and two targets give
		// (90 + 30) / 2 = 60 each.
		int dmg = Mathf.CeilToInt((baseDamage + party.status.INT*percent*3 + (isRampage ? 125 : 0)) / count);
		foreach (var e in targets) {
			// Knockback goes only to targets that this hit leaves alive.
			if (onbasira && dmg < e.currentHP)
				e.KnockBack((e.position - party.position).normalized * 5f);
			e.Damage(party, dmg, false);
		}
	}

	[RPC]
	private void EndChargeLaser()
	{
		power = 0f;
		if (state) {
			state.ExitState();
			state = null;
		}
	}

	[RPC]
	private void ShootChakram()
	{
		party.laserSkill.Exhaust();
	}

	private void OnGameOver()
	{
		// Any active charge is ended on all peers before updates are disabled.
		if (state)
			NetworkUtility.RPC(this, RPCMode.All, EndChargeLaser);
		enabled = false;
	}
}
