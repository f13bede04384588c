using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Base of every buff and debuff: a component on the victim's BattleActor object that lasts
/// duration seconds of battle time (negative, or 0 with no caster as the battle's own setup gives
/// it: until dismissed) and undoes itself in OnDestroy.
/// </summary>
public abstract class BuffEffect : MonoBehaviour
{
	public PartyBehaviour caster { get; private set; }
	public BattleChar casterChar { get; private set; }
	public int amount { get; private set; }
	public float timeRemain { get; private set; }

	public BattleActor victim { get; private set; }
	public PartyBehaviour victimParty { get { return victim as PartyBehaviour; } }

	/// <summary>Runs every battle frame while the buff lives.</summary>
	protected Action onUpdate;

	/// <summary>
	/// True once the buff was ended by Dismiss (dispel, purify, DismissBuff) rather than by running
	/// out of time.
	/// </summary>
	protected bool isDispeled { get; private set; }

	bool isEnded;

	public void Initialize(PartyBehaviour caster, BattleChar casterChar, int amount, float duration)
	{
		this.caster = caster;
		this.casterChar = casterChar;
		this.amount = amount;
		timeRemain = duration;
		victim = GetComponent<BattleActor>();
		OnInitialize();
	}

	protected virtual void OnInitialize() {}

	protected virtual void OnDestroy() {}

	public void Dismiss()
	{
		if (isEnded) return;
		isDispeled = true;
		End();
	}

	void End()
	{
		isEnded = true;
		Destroy(this);
	}

	// LateUpdate, so subclasses that define their own Update (BuffRitualBoundary) still expire.
	void LateUpdate()
	{
		if (isEnded || victim == null) return;
		if (onUpdate != null) onUpdate();
		// 負の時間は無期限; so is 0 with no caster (the early chapters' outposts). DenwaDead's 0 ends at once.
		if (timeRemain < 0f || timeRemain == 0f && caster == null) return;
		timeRemain = Mathf.Max(0f, timeRemain - BattleTime.deltaTime);
		if (timeRemain <= 0f) End();
	}

	protected bool IsExistOther<T>() where T : BuffEffect
	{
		return GetComponents<T>().Any(b => b && b != this && !b.isEnded);
	}

	protected void ExceptOther<T>() where T : BuffEffect
	{
		foreach (var b in GetComponents<T>().Where(b => b && b != this)) {
			b.Dismiss();
		}
	}
}
