/*
 * A ring projectile that travels in straight legs and bounces off the field edges: the controlling
 * side plans each leg and broadcasts it over RPC, every client interpolates along it, and the
 * first enemy party within size radius takes INT-based damage and ends the ring.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public partial class MoriyaRingBehaviour : TrapObjectBehaviour
{
	public float size;
	public float speed;
	
	public AudioClip fireSE;
	public AudioClip boundSE;
	
	public ParticleSystem ring;
	public ParticleSystem trail;
	
	private Vector3 startPos;
	private Vector3 nextDest;
	private float nextUpdateTime;
	private float duration;
	
	private int damage;
	private float sqrRange;
	private float moveSpeed;
	private Vector3 forward;
	private GameObject hitFxPrefab;
	private bool updating;
	
	protected override void OnInitialize()
	{
		SoundManager.PlaySE(fireSE);
		
		trail.startColor = summoner.teamColor;
		
		damage = Mathf.FloorToInt(25.0f + summoner.status.INT * 1.0f);
		sqrRange = Mathf.Pow(size, 2.0f);
		// For example, speed 40 gives 2.5 + 10 = 12.5 units per second.
		moveSpeed = 2.5f + this.speed * (10.0f / 40.0f);
		forward = transform.forward;
		hitFxPrefab = summonerChar.specaFx[2];
		UpdateDestination(false);
	}
	
	private void UpdateDestination(bool sync)
	{
		// updating stays true until SetDestination arrives, so OnUpdate does not plan another leg
		// while the RPC is pending.
		updating = true;
		
		Vector3 startPos = transform.position;
		Vector3 movement = forward * 100.0f;
		// Movement is clipped to the field, and the reported axis flips forward so the next leg
		// leaves the wall mirrored.
		ReflectDir reflect = BattleManager.ClampInField(startPos, ref movement);
		switch (reflect) {
			case ReflectDir.XAxis:
				forward.x *= -1.0f;
				break;
			case ReflectDir.ZAxis:
				forward.z *= -1.0f;
				break;
		}
		
		Vector3 nextDest = startPos + movement;
		duration = movement.magnitude / moveSpeed;
		float nextUpdateTime = BattleTime.time + duration;
		
		// The first leg is set locally without a broadcast.
		if (sync)
			JALDADOR.NetworkUtility.RPC<Vector3, Vector3, float, float>(this, RPCMode.All, SetDestination, startPos, nextDest, nextUpdateTime, duration);
		else
			SetDestination(startPos, nextDest, nextUpdateTime, duration);
	}
	
	[RPC]
	private void SetDestination(Vector3 startPos, Vector3 nextDest, float nextUpdateTime, float duration)
	{
		updating = false;
		this.startPos = startPos;
		this.nextDest = nextDest;
		this.nextUpdateTime = nextUpdateTime;
		this.duration = duration;
		
		SoundManager.PlaySE(boundSE);
	}
	
	protected override void OnUpdate()
	{
		if (isUnderControl) {
			Vector3 pos = transform.position;
			
			PartyBehaviour target = batman.AllParties(1 - summoner.teamID).Where(p => p.isAlive && (p.position - pos).sqrMagnitude <= sqrRange).FirstOrDefault();
			
			if (target) {
				target.Damage(summoner, damage, false);
				JALDADOR.NetworkUtility.RPC<Vector3>(this, RPCMode.All, HitFx, target.position);
				
				Die();
				return;
			}
		}
		
		if (nextUpdateTime <= BattleTime.time) {
			transform.position = nextDest;
			if (isUnderControl && !updating)
				UpdateDestination(true);
		}
		else {
			// r falls from 1 to 0 as the leg's end time approaches, which moves the ring from
			// startPos to nextDest.
			float r = Mathf.Clamp01((nextUpdateTime - BattleTime.time) / duration);
			transform.position = Vector3.Lerp(nextDest, startPos, r);
		}
	}
	
	protected override IEnumerator DieCoroutine()
	{
		// The ring disappears at once, but the object lives on until the trail's particles have
		// faded.
		ring.Stop();
		ring.Clear();
		
		while (trail.particleCount > 0) yield return null;
		
		Destroy(gameObject);
	}
}
