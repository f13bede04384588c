using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Network = JALDADOR.NetworkUtility;

public sealed partial class OutpostBehaviour : BattleActor
{
	// Prefab references:
	public GameObject protectCircle;
	public GameObject outerRing;
	public float outerRingSize;
	
	public GameObject ironwallBarrier;
	public AudioClip seIronwallBarrier;
	public ParticleSystem ironwallBreak;
	public AudioClip seIronwallBreak;
	
	public ParticleSystem siegeSparkles;
	public float siegeDamageInterval;
	
	public const int HomebaseID = 1;
	public const int HomebaseHP = 1000;
	public const int OutpostHP = 250;
	
	// Accessors:
	public override Vector3 position { get { return transform.position; } }
	public override Quaternion rotation { get { return Quaternion.LookRotation(teamID == 0 ? Vector3.right : Vector3.left); } }
	public override Vector3 forward { get { return teamID == 0 ? Vector3.right : Vector3.left; } }
	public override bool isAlive { get { return !isDead; } }
	
	public override bool IsSelectable(int selectorTeamID)
	{
		return !isDead;
	}
	
	public override void NotifyStatusUpdate() {}
	
	// Outposts are not "overlayed" with a color. They don't change shades.
	public override void SetOverlayColor(Color color) {}
	
	public override int CalcDamage(BattleActor attacker, ref bool isCritical)
	{
		if (attacker is PartyBehaviour)
		{
			// Only party attackers deal damage, before absorb. Example: COST 10 and INT 16 give 2
			// * 2 + 20 = 24.
			float skillDamage = (attacker.status.COST / 5.0f) * (attacker.status.INT / 8.0f) + 20.0f;
			return status.ApplyDamageAbsorb(skillDamage);
		}
		else
			return 0;
	}
	
	// Components:
	public int ironwall { get; private set; }
	public bool isProtected { get; private set; }
	public float sqrOuterRingSize { get; private set; }
	public AudioSource siegeSE { get; private set; }
	
	// Variables:
	bool isSieged = false;
	float siegeTimer = 0.0f;
	Color outerRingColor;
	Color siegedColor;
	GameObject blobShadow;
	
	public bool IsInRange(PartyBehaviour party)
	{
		return isAlive && otherParties.Any(o => o.party == party && o.sqrDistance <= sqrOuterRingSize);
	}
	
	// Forces the destination into being within this outpost's range as necessary
	public void ClampInRange(ref Vector3 destination)
	{
		Vector3 diff = destination - position;
		// The squared comparison avoids a square root. A point outside is pulled to 95% of the
		// radius, so a ring of 10 puts it 9.5 away.
		if (diff.sqrMagnitude >= sqrOuterRingSize)
			destination = position + diff.normalized * outerRingSize * 0.95f;
	}
	
	public void Show(bool shown)
	{
		transform.GetChild(0).gameObject.SetActive(shown);
		if (blobShadow)
			blobShadow.SetActive(shown);
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		siegeSE = GetComponent<AudioSource>();
	}
	
	// HomebaseID -- 1: represents the homebase of a team, HomebaseHP -- 1000: max hitpoints of the homebase, OutpostHP -- 250: max hitpoints of outposts.
	public void Initialize(int teamID, int partyID)
	{
		Network.RPC<int, int>(this, RPCMode.All, InitializeRP, teamID, partyID);
	}
	
	public override void BeginDepop()
	{
		// Prevent the outpost from being autoattacked after it had fulfilled its outerRingSize effect.
		outerRing.SetActive(false);
		
		SoundManager.PlaySE(seDepop);
		 // Only display the particle effect if this outpost is shown
		if (transform.GetChild(0).gameObject.activeSelf)
			Instantiate(deadParticlePrefab, transform.position, Quaternion.identity);
		
		StartCoroutine(DepopCoroutine());
	}
	
	IEnumerator DepopCoroutine()
	{
		var origin = transform.position;
		
		// Sink the outpost while shaking it sideways
		var tween = iTween.MoveAdd(gameObject, iTween.Hash("y", -3, "easeType", iTween.EaseType.easeInQuart, "time", 5));
		// The loop ends once iTween removes its component. The shake only rewrites x and z, so the
		// tweened y still sinks.
		while (tween)
		{
			if (tween.enabled)
				transform.position = new Vector3(origin.x + UnityEngine.Random.Range(-0.1f, 0.1f), transform.position.y, origin.z + UnityEngine.Random.Range(-0.1f, 0.1f));
			
			yield return new WaitForSeconds(0.03f);
		}
	}
	
	public void SetIronWall(int amount)
	{
		ironwall = amount;
		
		if (amount > 0)
			ironwallBarrier.SetActive(true);
		else
			ironwallBarrier.SetActive(false);
	}
	
	// Take away an ironwall layer from this outpost
	public void BreakIronWall()
	{
		// The new count is computed here and sent, so every receiver sets the same value instead
		// of each decrementing its own.
		Network.RPC<int>(this, RPCMode.All, BreakIronWallRP, ironwall - 1);
	}
	
	[RPC]
	void BreakIronWallRP(int ironwall)
	{
		this.ironwall = ironwall;
		if (ironwall > 0)
		{
			// Play an impact sound effect and a flashing effect
			SoundManager.PlaySE(seIronwallBarrier);
			StartCoroutine(IronwallFlash());
		}
		else
		{
			SoundManager.PlaySE(seIronwallBreak);
			ironwallBarrier.SetActive(false);
			ironwallBreak.Play();
		}
	}
	
	IEnumerator IronwallFlash()
	{
		var originalColor = ironwallBarrier.GetComponent<Renderer>().material.color;
		ironwallBarrier.GetComponent<Renderer>().material.color = Color.white;
		
		// The white flash lasts exactly one frame.
		yield return null;
		
		ironwallBarrier.GetComponent<Renderer>().material.color = originalColor;
	}
	
	// Siege the outpost
	public void Siege()
	{
		isSieged = true;
	}
	
	void UpdateTeamGauge()
	{
		if (partyID == HomebaseID)
			batman.hud.SetGaugeValue(teamID, (float)currentHP / maxHP);		// Homebase life gauge
		else if (partyID == 0)
			batman.hud.SetSubGauge1Value(teamID, (float)currentHP / maxHP);
		else
			batman.hud.SetSubGauge2Value(teamID, (float)currentHP / maxHP);
	}
	
	void OnDamage(BattleActor attacker, int amount, int actualAmount, bool critical)
	{
		var party = attacker as PartyBehaviour;
		if (party)
			batman.SetLastAttackParty(party);
		
		// The homebase is excluded so it never forwards to itself. The post-absorb amount is
		// passed on, with no attacker.
		if (isUnderControl && partyID != HomebaseID)
			batman.outposts[teamID, HomebaseID].Damage(null, actualAmount);
		
		UpdateTeamGauge();
	}
	
	void OnHeal(BattleActor healer, int amount, int actualAmount, bool overdose)
	{
		if (isUnderControl && partyID != HomebaseID)
			batman.outposts[teamID, HomebaseID].Heal(null, actualAmount);
		
		UpdateTeamGauge();
	}
	
	void OnDead(BattleActor attacker)
	{
		if (partyID != HomebaseID)
			batman.QueueRetreatEvent(this);
		// Death also stops the siege sparkles and sound.
		OnGameOver();
	}
	
	void OnGameOver()
	{
		siegeSparkles.Stop();
		siegeSparkles.Clear();

		siegeSE.enabled = false;
	}
	
	void OnDisable()
	{
		siegeSE.Pause();
	}
	
	void Update()
	{
		// Protection is not updated while BattleTime.time is exactly zero.
		if (isDead || BattleTime.time == 0.0f)
			return;
		
		// Check if any friendly party is around the outpost
		isProtected = otherParties.Any(o => o.party.teamID == teamID && o.sqrDistance <= sqrOuterRingSize && o.party.IsSelectable(teamID));
	}
	
	void LateUpdate()
	{
		if (isDead || BattleTime.time == 0.0f)
			return;
		
		// Adjust outer ring color for blinking animation
		if (isProtected)
		{
			protectCircle.SetActive(true);
			
			// Alpha pulses between 0.2 and 0.5.
			siegedColor.a = outerRingColor.a = 0.35f + 0.15f * Mathf.Sin(BattleTime.time * 5.0f);
		}
		else
		{
			protectCircle.SetActive(false);
			
			siegedColor.a = outerRingColor.a = 0.5f;
		}
		
		// Apply a sieged status or not
		if (isSieged)
		{
			// Should reset every update since this method is suppose to be called within Update()
			isSieged = false;
			
			// An offense to the other party...
			if (isUnderControl)
			{
				// Siege() must be called every frame, because the flag is cleared above and the
				// timer resets otherwise.
				siegeTimer += BattleTime.deltaTime;
				if (siegeTimer >= siegeDamageInterval)
				{
					// Keep fraction part of the time for "off-schedule" stencil and the actual damaging.
					siegeTimer -= siegeDamageInterval;
					
					// For each (closer) party inside the outer ring...
					foreach (var o in otherParties.Where(o => o.party.IsSelectable(teamID)))
					{
						// Quit if this (current) party happens to be outside the ring...
						// ASSUMPTION: otherParties is sorted in order of party distance!
						if (o.sqrDistance > sqrOuterRingSize) break;
						
						// Use PartyBehaviour.Damage( ... ) to preserve EXP system...
						bool isCritical = false;
						
						int damage = o.party.CalcDamage(this, ref isCritical);
						o.party.Damage(this, damage, isCritical);
					}
				}
			}
			
			// Make semi-transparent color opaque to make the circle conspicuous
			outerRing.GetComponent<Renderer>().material.color = siegedColor;
			// This opaque alpha only reaches the protect circle. The next frame reassigns alpha
			// before the ring uses it again.
			siegedColor.a = 1.0f;
			protectCircle.GetComponent<Renderer>().material.color = siegedColor;
			
			if (!siegeSparkles.isPlaying)
				siegeSparkles.Play();
			if (!siegeSE.isPlaying)
				siegeSE.Play();
		}
		else
		{
			// Any frame without a siege restarts the damage countdown.
			siegeTimer = 0.0f;
			
			// Reset
			outerRing.GetComponent<Renderer>().material.color = outerRingColor;
			// Same as above: only the protect circle is drawn opaque.
			outerRingColor.a = 1.0f;
			protectCircle.GetComponent<Renderer>().material.color = outerRingColor;
			
			if (siegeSparkles.isPlaying)
				siegeSparkles.Stop();
			if (siegeSE.isPlaying)
				siegeSE.Stop();
		}
	}
}
