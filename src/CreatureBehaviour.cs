/*
 * Base for summoned creatures that fight for a limited time: Initialize links the creature to its
 * summoner, builds its stats from the inspector values and then calls the subclass OnInitialize
 * hook, while Update counts the lifetime down in battle time and drives OnUpdate until it runs
 * out.
 */
using UnityEngine;

public abstract class CreatureBehaviour : BattleActor
{
	public int HP;
	public int ATK;
	public int INT;
	public int RNG;
	public int SPD;
	public GameObject summonFxPrefab;
	public Renderer charRenderer;
	public Transform visualRoot;
	
	private float timeRemain_;
	protected const float TurnSpeed = 1080.0f;
	
	protected PartyBehaviour summoner;
	protected BattleChar summonerChar;
	
	protected abstract void OnInitialize();
	protected abstract void OnUpdate();
	
	public void Initialize(PartyBehaviour summoner, int charIndex, float time)
	{
		this.summoner = summoner;
		this.summonerChar = summoner.GetCharByIndex(charIndex);
		timeRemain_ = time;
		// OnInitialize runs last, after the summoner, the timer and the stats have been set.
		Initialize(summoner.teamID, summoner.partyID, new Status(HP, ATK, INT, RNG, SPD));
		if (summonFxPrefab)
			Instantiate(summonFxPrefab, transform.position, transform.rotation);
		OnInitialize();
	}
	
	public override Vector3 position { get { return transform.position; } }
	public override Quaternion rotation { get { return transform.rotation; } }
	/// <summary>
	/// Rounded up for display, so 2.3 seconds left reads as 3.
	/// </summary>
	public int timeRemain { get { return Mathf.CeilToInt(timeRemain_); } }
	public override bool isAlive { get { return timeRemain_ > 0.0f && currentHP > 0; } }
	
	void Update()
	{
		if (batman.isGameOver || !isAlive)
			return;
		
		timeRemain_ -= BattleTime.deltaTime;
		
		// While frozen, the timer is held just above zero so isAlive stays true and the creature
		// cannot expire until it is released.
		if (isFreezing) {		// 行動不可
			if (timeRemain_ <= 0.0f)
				timeRemain_ = 0.0001f;
		}
		else {
			// Once time runs out, OnUpdate stops and only the controlling side calls Die.
			if (timeRemain_ > 0.0f)
				OnUpdate();
			else if (isUnderControl)
				Die();
		}
	}
	
	public override bool IsSelectable(int selectorTeamID)
	{
		// Creatures can never be picked as a target.
		return false;
	}
	
	public override void SetOverlayColor(Color color)
	{
		if (charRenderer)
			charRenderer.material.SetColor("_Overlay", color);
	}
	
	public override void NotifyStatusUpdate()
	{
	}
	
	public override void BeginDepop()
	{
	}
	
	public override int CalcDamage(BattleActor attacker, ref bool isCritical)
	{
		isCritical = false;
		// Any hit deals exactly 1 damage and is never critical.
		return 1;
	}
}
