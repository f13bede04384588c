using UnityEngine;

/// <summary>
/// Buff that repeatedly casts the caster's spell card
/// </summary>
public class BuffSampoHissatsu : UberBuff
{
	#region Constants

	/// <summary>Interval to shoot a spell card</summary>
	public const float CastInterval = 2.5f;
	#endregion

	#region Fields & Properties
	/// <summary>Timing to cast next</summary>
	private float nextCastTime;

	private BattleManager batman;

	/// <summary>Spell card of the caster</summary>
	private SpecaBehaviour speca;
	private float defaultAngle;

	/// <summary>Number of shots so far</summary>
	public int count { get; private set; }

	/// <summary>The latest reference spell force</summary>
	public float lastSpecaPower { get; private set; }
	#endregion
	#region Methods

	public void CountUp() => count++;

	protected override void OnInitialize()
	{
		base.OnInitialize();

		count = 0;
		nextCastTime = BattleTime.time + CastInterval;
		batman = BattleManager.instance;
		speca = casterChar.speca;
		// Saved so OnDestroy can restore the beam angle after aiming changed it.
		defaultAngle = speca.area.height_angle;

		// Only the controlling client fires, so each cast happens once.
		if (caster.isUnderControl) {
			onUpdate += OnUpdate;
		}

		caster.HideFellow(true);
	}

	protected override void OnDestroy()
	{
		// SpecA Beam Height Reset
		speca.area.height_angle = defaultAngle;

		caster.HideFellow(false);

		base.OnDestroy();
	}
	#endregion

	#region Frame events
	private void OnUpdate()
	{
		// This process is terminated if the manager does not exist
		if (!BattleManager.exists)
			return;

		// Pushing the deadline by deltaTime pauses the countdown instead of firing as soon as the
		// caster leaves base or thaws.
		if (caster.isInBase || caster.isFreezing) {
			// Disable spell card firing while in base or freezing
			nextCastTime += BattleTime.deltaTime;
		} else if (nextCastTime <= BattleTime.time) {
			// Added to the old deadline, keeping a steady 2.5 s rhythm even when a frame is late.
			nextCastTime += CastInterval;

			lastSpecaPower = batman.GetSpecaPower(caster.teamID);

			Quaternion rotation = caster.rotation;
			float offset = speca.area.offset;
			// The cursor aim applies only when the local player is on the caster's team; otherwise
			// the caster's facing is used.
			var player = Object.FindObjectOfType<PlayerController>();
			if (player && player.teamID == caster.teamID) {
				Vector3 toCursor = player.cursorPosition - caster.position;
				float distance = toCursor.magnitude;
				rotation = speca.GetCurrentDir(caster.teamID, rotation, toCursor, distance);
			}

			var targets = speca.FilterSpecaTargets(caster, batman.allActors, rotation, offset);
			// amount is passed as the spell card argument, where BuffSanaMeteor passes a character
			// index.
			batman.FireSpellCard(caster, amount, targets, rotation * Vector3.forward, offset);
		}
	}
	#endregion
}
