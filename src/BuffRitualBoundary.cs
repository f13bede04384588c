using UnityEngine;

/// <summary>
/// Special class for bordered areas caused by some spell cards
/// </summary>
public abstract class BuffRitualBoundary : BuffBase
{
	#region Constants
	/// <summary>Interval work timing (sec)</summary>
	const float INTERVAL = 1f;
	#endregion

	#region Fields & Properties

	private BattleManager _batman;
	/// <summary>Convenient access of the battle manager</summary>
	protected BattleManager batman { get { return _batman; } private set { _batman = value; } }

	/// <summary>Next working timing</summary>
	private float nextActionTime;

	/// <summary>Border rendering effect</summary>
	private GameObject fx;
	#endregion

	#region  Abstract Methods
	/// <summary>Called when updated per one second</summary>
	protected abstract void OnAction();
	#endregion

	#region Overridable Methods
	protected override void OnInitialize()
	{
		batman = BattleManager.instance;
	}

	protected override void OnDestroy()
	{
		// Skipped when the battle manager is gone, since parties and their effects are being torn
		// down too.
		if (!BattleManager.exists)
			return;

		// The particle system is stopped and left to finish, not destroyed at once, so the border
		// fades out.
		if (fx) {
			victimParty.RemoveFx(fx);
			fx.transform.GetChild(0).GetComponent<ParticleSystem>().Stop();
			fx.AddComponent<AutoDestroyParticle>();
		}
	}
	#endregion
	#region Protected Methods
	/// <summary>Apply the status change effect caused by the borders to the target according to the party</summary>
	protected void ApplyBuff<BuffT, DebuffT>(PartyBehaviour target)
		where BuffT : BuffBase where DebuffT : DebuffBase
	{
		// Allies of the boundary owner get BuffT and everyone else gets DebuffT; a present
		// component is never added twice.
		if (target.teamID == victimParty.teamID) {
			var buff = target.GetComponent<BuffT>();
			if (!buff)
				target.AddBuff<BuffT>(victimParty);
		} else {
			var debuff = target.GetComponent<DebuffT>();
			if (!debuff)
				target.AddBuff<DebuffT>(victimParty);
		}
	}

	/// <summary>Clear the status change effect caused by the borders if invalid.</summary>
	protected void ClearBuff<BuffT, DebuffT>(PartyBehaviour target)
		where BuffT : BuffBase where DebuffT : DebuffBase
	{
		// Removes only the type matching the target's team, so a target that changed sides keeps
		// the other type.
		if (target.teamID == victimParty.teamID) {
			var buff = target.GetComponent<BuffT>();
			if (buff)
				target.DismissBuff<BuffT>(buff);
		} else {
			var debuff = target.GetComponent<DebuffT>();
			if (debuff)
				target.DismissBuff<DebuffT>(debuff);
		}
	}
	#endregion

	#region Frame events
	private void Update()
	{
		// On the first frame nextActionTime is zero, so OnAction runs immediately once the battle
		// clock has started.
		if (BattleTime.time < nextActionTime) // When the required time has not elapsed since the last execution
			return;

		// Scheduled from the current time, not the previous deadline, so a long frame shifts the
		// next tick later rather than firing twice to catch up.
		nextActionTime = BattleTime.time + INTERVAL;

		// Execute process
		OnAction();
	}
	#endregion
}
