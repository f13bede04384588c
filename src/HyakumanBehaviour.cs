/*
 * Drives a thrown fireball trap: it arcs from above the summoner to a target marker over the
 * creature's lifetime while two rings close in on the marker as a timer, and on landing every
 * living enemy party within size of the marker takes ATK-based damage.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class HyakumanBehaviour : TrapObjectBehaviour
{
	public GameObject fireball;
	public GameObject targetSight;
	public GameObject targetTimerIn;
	public GameObject targetTimerOut;
	public float size = 6.0f;
	public float height = 20.0f;
	public AudioClip fireSE;
	public AudioClip throwSE;
	public AudioClip exploSE;
	
	private float sqrRange;
	private Vector3 basePos;
	private Vector3 velocity;
	private int damage;
	private float duration;
	private float elapsed;
	private float yAccel;
	private GameObject dieFxPrefab;
	
	protected override void OnInitialize()
	{
		sqrRange = size * size;
		basePos = summoner.position + Vector3.up * 3.0f;
		fireball.transform.position = basePos;
		
		// For example, ATK 50 gives 550 + 200 = 750.
		damage = 550 + summoner.status.ATK * 4;
		duration = timeRemain;
		// Horizontal speed covers the distance to the marker in exactly duration seconds, and
		// yAccel brings the vertical speed to zero at half time: with duration 4 and height 20,
		// yAccel is 10 and the fireball is back at launch height after 4 seconds.
		velocity = (targetSight.transform.position - basePos) / duration;
		velocity.y = height;
		yAccel = velocity.y / (duration / 2.0f);
		ParticleSystem.MainModule sightMain = targetSight.GetComponent<ParticleSystem>().main;
		sightMain.startColor = summoner.teamColor / 2.0f;
		
		targetTimerIn.GetComponent<Renderer>().material.SetColor("_TintColor", Color.clear);
		targetTimerOut.GetComponent<Renderer>().material.SetColor("_TintColor", Color.clear);
		
		dieFxPrefab = summonerChar.specaFx[1];
		
		SoundManager.PlaySE(fireSE);
		StartCoroutine(ThrowSECoroutine());
	}
	
	private IEnumerator ThrowSECoroutine()
	{
		while (true) {
			// The throw sound waits until battle time is unpaused.
			if (BattleTime.isPaused) {
				yield return null;
				continue;
			}
			
			SoundManager.PlaySE(throwSE);
			break;
		}
	}
	
	protected override void OnUpdate()
	{
		float s = 0.98f * elapsed / duration;
		// The inner ring grows from 0 to 0.98 while the outer ring shrinks from 2.98 to 0.98, so
		// they meet when the fireball lands.
		targetTimerIn.transform.localScale = new Vector3(s, 0.5f, s);
		s = 2.98f - 2.0f * elapsed / duration;
		targetTimerOut.transform.localScale = new Vector3(s, 0.5f, s);
		
		Color c = summoner.teamColor * (elapsed / duration);
		c.a = 1.0f;
		targetTimerIn.GetComponent<Renderer>().material.SetColor("_TintColor", c);
		targetTimerOut.GetComponent<Renderer>().material.SetColor("_TintColor", c);
		
		fireball.transform.Translate(velocity * BattleTime.deltaTime);
		if (fireball.transform.position.y < basePos.y) {
			fireball.SetActive(false);
			targetSight.SetActive(false);
			Die();
		}
		else {
			elapsed += BattleTime.deltaTime;
			velocity.y -= yAccel * BattleTime.deltaTime;
		}
	}
	
	protected override IEnumerator DieCoroutine()
	{
		Vector3 pos = targetSight.transform.position;
		foreach (PartyBehaviour p in batman.AllParties(1 - summoner.teamID).Where(p => p.isAlive && (p.position - pos).sqrMagnitude < sqrRange)) {
			p.Damage(summoner, damage);
			p.CreateFxInstance(dieFxPrefab);
		}
		
		yield break;
	}
}
