using UnityEngine;

/// <summary>
/// Sana's meteor strike buff
/// </summary>
public class BuffSanaMeteor : BuffEffect
{
	/// <summary>Accumulated interest</summary>
	public float gained { get; private set; }

	public GameObject fxPrefab { get; private set; }

	private GameObject fx;
	private GameObject specaPowerFxPrefab;

	private BattleManager batman;
	private SpecaBehaviour speca;

	private float defaultRadius;
	private float defaultOffset;

	private void OnUpdate()
	{
		// Increase the size of the impact point of meteors
		float inc = batman.GetSpecaPowerGain(caster.teamID) * 2;
		gained += inc;
		// Keep charging while there is enough spell power
		if (batman.GetSpecaPower(caster.teamID) > inc * 1.5f) {
			// The pool pays 1.5 times what the area grows: a gain of 2 per frame costs 3.
			batman.AddSpecaPower(caster.teamID, -(inc * 1.5f));
			// Expanding both impact at the same pace
			speca.area.width_radius += inc;
			speca.area.offset += inc / 2;
			// Keep the spell card on cooldown while charging
			speca.SetCooldownTime(999);
		} else if (caster.isAlive && !caster.isFreezing) {
			// Stop charging and fire
			onUpdate -= OnUpdate;

			Quaternion rotation = caster.rotation;
			float offset = speca.area.offset;
			var player = Object.FindObjectOfType<PlayerController>();
			if (player && player.teamID == caster.teamID) {
				Vector3 toCursor = player.cursorPosition - caster.position;
				float distance = toCursor.magnitude;
				rotation = speca.GetCurrentDir(caster.teamID, rotation, toCursor, distance);
			}

			var targets = speca.FilterSpecaTargets(caster, batman.allActors, rotation, offset);
			batman.FireSpellCard(caster, caster.GetCharIndex(casterChar), targets, rotation * Vector3.forward, offset);

			// Consume spell power
			batman.AddSpecaPower(caster.teamID, -12f);
		} else {
			onUpdate -= OnUpdate;
			caster.DismissBuff<BuffSanaMeteor>(this);
		}
	}
}
