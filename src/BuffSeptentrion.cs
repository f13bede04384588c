/*
 * Places seven traps one at a time, 1.5 seconds apart, on the client that controls the caster.
 * Each trap is aimed at the local player's cursor when that player is on the caster's team;
 * otherwise it goes straight ahead at the spell card's default offset. The trap parameters and the
 * trap's facing are built once at start. After the seventh trap the buff unhooks its update and
 * dismisses itself.
 */
using UnityEngine;

/// <summary>
/// Seven-trap spell card buff
/// </summary>
public class BuffSeptentrion : BuffEffect
{
	private int spawned;
	private SpecaEffects.Params param;
	private Quaternion rot;
	/// <summary>Time to create a trap</summary>
	private float nextTrapTime;

	/// <summary>Trap generation interval (sec)</summary>
	private const float trapInterval = 1.5f;

	protected override void OnInitialize()
	{
		if (caster.isUnderControl) {
			spawned = 0;
			param = new SpecaEffects.Params() {
				caster = caster,
				casterChar = casterChar,
				distance = casterChar.speca.area.offset,
			};
			// The trap's facing depends only on the team: +90 degrees about Y for team 0 and -90
			// for any other team. It does not follow the aim.
			rot = Quaternion.Euler(0f, caster.teamID == 0 ? 90 : -90, 0f);
			nextTrapTime = BattleTime.time + trapInterval;

			onUpdate += OnUpdate;
		}
	}

	protected override void OnDestroy()
	{
	}

	private void OnUpdate()
	{
		if (nextTrapTime <= BattleTime.time) {
			// The timer restarts from the current time instead of adding to the old one, so a late
			// frame never places two traps in a row.
			nextTrapTime = BattleTime.time + trapInterval;
			spawned++;

			Quaternion rotation = caster.rotation;
			float offset = casterChar.speca.area.offset;
			var player = Object.FindObjectOfType<PlayerController>();
			if (player && player.teamID == caster.teamID) {
				Vector3 toCursor = player.cursorPosition - caster.position;
				float distance = toCursor.magnitude;
				// The cursor distance is converted through GetCurrentRange; without a matching
				// player the offset stays at area.offset.
				offset = casterChar.speca.GetCurrentRange(distance);
				rotation = casterChar.speca.GetCurrentDir(caster.teamID, rotation, toCursor, distance);
			}

			Vector3 position = caster.position + (rotation * Vector3.forward) * offset;
			// spawned has already been incremented, so traps 1 to 6 get kind 1 and the seventh
			// gets kind 2.
			SpecaEffects.SetupTrap(param, spawned < 7 ? 1 : 2, position, rot, 0.75f);

			if (spawned >= 7) {
				onUpdate -= OnUpdate;
				caster.DismissBuff<BuffSeptentrion>(this);
			}
		}
	}
}
