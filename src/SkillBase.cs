/*
 * Base for party skills. Initialize caches the party and applies the starting level through
 * SetLevel, which lets the subclass's ChangeLevel run before the new level is stored. ActiveSkill
 * adds a charge timer that ticks with battle time, capped at chargeMax, while the party is alive
 * and not frozen. PassiveSkill adds nothing.
 */
using System.Diagnostics;
using UnityEngine;

public abstract class SkillBase : MonoBehaviour
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	PartyBehaviour _party;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	int _level;
	public int level
	{
		get
		{
			return this._level;
		}
		private set
		{
			this._level = value;
		}
	}

	public static int SkillMask(SkillType type)
	{
		// One bit per type, so type 3 gives 8.
		return 1 << (int)type;
	}

	protected abstract void ChangeLevel(int newLevel);

	public void SetLevel(int newLevel)
	{
		// ChangeLevel runs while level still holds the old value.
		ChangeLevel(newLevel);
		this.level = newLevel;
	}

	protected PartyBehaviour party
	{
		get
		{
			return this._party;
		}
		private set
		{
			this._party = value;
		}
	}

	public virtual void Initialize(int level)
	{
		party = GetComponent<PartyBehaviour>();
		SetLevel(level);
	}



}
public abstract class ActiveSkill : SkillBase
{
	protected abstract float chargeMax { get; }
	/// <summary>
	/// Starts at 99, so any skill with chargeMax up to 99 is ready immediately; the first Update
	/// clamps the timer to chargeMax.
	/// </summary>
	float timer = 99f;
	int rampageCount;

	public float charge
	{
		get
		{
			return timer / chargeMax;
		}
	}

	public bool isReady
	{
		get
		{
			return timer >= chargeMax;
		}
	}

	public void Ready()
	{
		timer = chargeMax;
	}
	public void Exhaust()
	{
		timer = 0f;
	}

	public bool isRampage
	{
		get
		{
			return rampageCount > 0;
		}
	}
	/// <summary>
	/// Rampages nest through a counter. On the last release the charge fraction is read before and
	/// applied after, so a chargeMax that depends on isRampage keeps the same fraction; 0.5 under
	/// max 2 becomes timer 5 under max 10.
	/// </summary>
	public void Rampage(bool active)
	{
		if (active) {
			rampageCount++;
		} else {
			var charge = this.charge;
			rampageCount = Mathf.Max(0, rampageCount - 1);
			if (rampageCount == 0) {
				timer = chargeMax * charge;
			}
		}
	}

	void Update()
	{
		if (!party.isAlive || party.isFreezing) return;
		timer = Mathf.Clamp(timer + BattleTime.deltaTime, 0f, chargeMax);
		OnUpdate();
	}

	protected virtual void OnUpdate() {}
}
public abstract class PassiveSkill : SkillBase
{
}
