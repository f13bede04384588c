/*
 * Two coroutine spell effects that point the camera, act only when the caster is under control,
 * wait the default effect time, then set the cooldown to their INT-scaled duration.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SpecaType = SpecaData.SpecaType;

public static partial class SpecaEffects
{
	public static IEnumerator CurseStep (Params param, SpecaBehaviour speca)
	{
		// Multiplying before the integer division keeps precision: INT 14 gives 15 + 70/7 = 25.
		var duration = 15 + param.caster.status.INT * 5 / 7;
		var position = param.caster.position + param.direction * param.distance;
		var rotation = Quaternion.LookRotation (param.direction);
		var battleCamera = BattleManager.instance.battleCamera;

		battleCamera.SetDistance (CamDistSelf, true);
		battleCamera.SetPos (position);

		// The camera moves for any caster, but the creature spawns only under control.
		if (param.caster.isUnderControl) {
			SummonCreature (param, 0, position, rotation, duration);
		}
		
		yield return new WaitForSeconds (DefaultEffectTime);
		
		speca.SetCooldownTime (duration);
	}

	public static IEnumerator Daikekkai (Params param, SpecaBehaviour speca)
	{
		// Integer division truncates: INT 14 gives 8 + 14/3 = 12.
		var duration = 8 + param.caster.status.INT / 3;
		var battleManager = BattleManager.instance;
		var battleCamera = battleManager.battleCamera;

		battleCamera.SetDistance (CamDistWide, true);
		battleCamera.SetPos (battleManager.outposts [param.caster.teamID, OutpostBehaviour.HomebaseID].position);

		if (param.caster.isUnderControl) {
			foreach (var outpost in battleManager.AllOutposts (param.caster.teamID).Where (o => o.isAlive)) {
				outpost.AddBuff<BuffDaikekkai> (param.caster, 0, duration);
			}
		}

		SoundManager.PlaySE (param.casterChar.specaFx [0].GetComponent<AudioSource> ().clip);

		yield return new WaitForSeconds (DefaultEffectTime);

		// The cooldown equals the buff length and is set only after the wait.
		speca.SetCooldownTime (duration);
	}
}
