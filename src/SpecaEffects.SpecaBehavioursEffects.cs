/*
 * Coroutines for special abilities 201 to 210. Each one works out an effect duration, often from
 * the caster's INT, moves the battle camera and spawns visuals. It applies buffs, debuffs or
 * summons only when the caster is under control, then waits and usually sets the cooldown to that
 * duration. Several of them pass a lambda to ApplyMusicEffect, and the lambda picks an effect for
 * each target from a level value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JALDADOR;

public static partial class SpecaEffects
{
	public static IEnumerator Speca201(SpecaBehaviour speca, Params param)
	{
		// Integer division truncates the INT term, so INT 23 gives 15 + 4 = 19 seconds.
		int time = 15 + param.caster.status.INT / 5;

		BattleCamera  battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistWide, true);

		// The camera change and the per-target visuals below run for every caster. Only the buff
		// and debuff logic is gated on control.
		if (param.caster.isUnderControl)
		{
			param.caster.AddBuff<BuffYuureisen>(param.caster, 0, time);
		}

		if (param.targets.Length > 0)
		{
			yield return new WaitForSeconds(0.2f);

			foreach (BattleActor target in param.targets)
			{
				// One effect object per target, built from the character's second effect prefab.
				SpecaFxYuureisen eff = Utils.Instantiate<SpecaFxYuureisen>(param.casterChar.specaFx[1]);
				eff.Initialize(param.caster, target, time);

				if (param.caster.isUnderControl)
				{
					target.AddBuff<DebuffYuureisen>(param.caster, 0, time);
				}
			}
		}

		yield return new WaitForSeconds(2);

		// The cooldown is set only after both waits have finished.
		speca.SetCooldownTime(time);

		if (param.caster.isUnderControl)
		{
			// Raises the caster team's maximum special power by 2.
			BattleManager.instance.ChangeSpecaPowerMax(param.caster.teamID, +2);
		}
	}

	public static IEnumerator Speca202(SpecaBehaviour speca, Params param)
	{
		// Multiplication happens before division, so INT 10 gives 7 + 50 / 7 = 7 + 7 = 14.
		int time = 7 + param.caster.status.INT * 5 / 7;

		yield return ApplyMusicEffect(speca, param, (target, level) => 
		{
			// Levels of 3 and above give BuffGuarneri. Level 2 gives an ATK buff of 6, and any
			// other level, including 0 or a negative value, gives 3.
			if (level >= 3) {
				target.AddBuff<BuffGuarneri>(param.caster, 0, time);
			} else if (level == 2) {
				target.AddBuff<BuffATK>(param.caster, 6, time);
			} else {
				target.AddBuff<BuffATK>(param.caster, 3, time);
			}
		});

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca203(SpecaBehaviour speca, Params param)
	{
		int time = 7 + param.caster.status.INT * 5 / 7;

		yield return ApplyMusicEffect(speca, param, (target, level) => 
		{
			if (level >= 3) {
				// Level 3 and above applies the defense-critical effect. The lower levels use
				// fixed buff values, with durations from CALC_TIME(170) rather than from time.
				SpecaDefenseCritical.Apply(target, 1, BattleManager.CALC_TIME(170));
			} else if (level == 2) {
				// ゲームデータは減算値
				target.AddBuff<ReductionCR>(param.caster, 5, BattleManager.CALC_TIME(170));
			} else {
				// This call passes no duration, unlike the other branches.
				target.AddBuff<DebuffAbsorb>(param.caster, 6);
			}
		});

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca204(SpecaBehaviour speca, Params param)
	{
		int time = 7 + param.caster.status.INT * 5 / 7;

		yield return ApplyMusicEffect(speca, param, (target, level) => 
		{
			if (level >= 3) {
				// Same level split as Speca203, applied to offensive critical effects.
				SpecaRandomCritical.Apply(target, 2, BattleManager.CALC_TIME(170));
			} else if (level == 2) {
				target.AddBuff<AdvantageOnTime>(param.caster, 20, BattleManager.CALC_TIME(170));
			} else {
				target.AddBuff<BuffCritical>(param.caster, 10, BattleManager.CALC_TIME(170));
			}
		});

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca205(SpecaBehaviour speca, Params param)
	{
		int time = 20 + param.caster.status.INT * 5 / 7;

		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistWide, true);

		if (param.caster.isUnderControl)
		{
			// The buff value is the area radius squared, floored. A radius of 3.5 gives 12.25,
			// which floors to 12.
			int sqrRadius = Mathf.FloorToInt(Mathf.Pow(speca.area.width_radius, 2));
			param.caster.AddBuff<BuffColdsnapBoundary>(param.caster, sqrRadius, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca206(SpecaBehaviour speca, Params param)
	{
		int time = 20 + param.caster.status.INT * 5 / 7;
		// The summon point lies distance units from the caster along direction. LookRotation turns
		// the summon to face that same direction.
		Vector3 targetPos = param.caster.position + param.direction * param.distance;
		Quaternion targetRotation = Quaternion.LookRotation(param.direction);

		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistSelf, true);
		battleCamera.SetPos(targetPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, targetPos, targetRotation, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca207(SpecaBehaviour speca, Params param)
	{
		// The duration is fixed and does not depend on INT.
		int time = 25;
		Vector3 targetPos = param.caster.position + param.direction * param.distance;
		Quaternion targetRotation = Quaternion.LookRotation(param.direction);

		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistSelf, true);
		battleCamera.SetPos(targetPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, targetPos, targetRotation, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca208(SpecaBehaviour speca, Params param)
	{
		int time = 25 + param.caster.status.INT / 4;
		Vector3 targetPos = param.caster.position + param.direction * param.distance;
		Quaternion targetRotation = Quaternion.LookRotation(param.direction);

		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistSelf, true);
		battleCamera.SetPos(targetPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, targetPos, targetRotation, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);
	}

	public static IEnumerator Speca209(SpecaBehaviour speca, Params param)
	{
		int time = 40;
		BattleManager mgr = BattleManager.instance;
		BattleCamera battleCamera = mgr.battleCamera;

		if (param.targets.Length > 0)
		{
			float specaPowerNow = mgr.GetSpecaPowerMax(param.caster.teamID);
			int randomNo = -1;
			// Maps the team's maximum special power to a pattern. A maximum of 6 or less gives 3,
			// 7 to 9 gives 2, 10 to 12 gives 1, and anything above 12 gives 0 or less, which
			// matches no case.
			int effectPattern = 3 - Mathf.CeilToInt(Mathf.Max(0, specaPowerNow - 6) / 3);
			Utils.Log("" + effectPattern);
			switch (effectPattern)
			{
			case 1:
				OutpostBehaviour outpost = param.targets[UnityEngine.Random.Range(0, param.targets.Length)] as OutpostBehaviour;
				// Pattern 1 hits one random outpost with a value of 50.
				outpost.AddBuff<BuffHeianNightmare>(param.caster, 40 + 10 * effectPattern, time);
				// The camera moves only for the owner team.
				if (mgr.battleData.IsOwnerTeam(param.caster.teamID))
				{
					battleCamera.SetDistance(CamDistSelf, true);
					battleCamera.SetPos(outpost.position);
				}
				break;
			case 2:
				// Picks one target for case 3 to skip. Pattern 2 therefore gives 60 to every
				// outpost but one. When pattern 3 is entered directly, randomNo stays -1, so all
				// targets get 70.
				randomNo = UnityEngine.Random.Range(0, param.targets.Length);
				goto case 3;
			case 3:
				for (int i = 0; i < param.targets.Length; i++)
				{
					if (i == randomNo)
					{
						continue;
					}

					OutpostBehaviour targetOutpost = param.targets[i] as OutpostBehaviour;
					targetOutpost.AddBuff<BuffHeianNightmare>(param.caster, 40 + 10 * effectPattern, time);
				}
				if (mgr.battleData.IsOwnerTeam(param.caster.teamID))
				{
					battleCamera.SetDistance(CamDistHigh, true);
					// Centres the camera on the caster team's home base.
					battleCamera.SetPos(mgr.outposts[param.caster.teamID, OutpostBehaviour.HomebaseID].position);
				}
				break;
			}

			if (mgr.battleData.IsOwnerTeam(param.caster.teamID))
			{
				// The sound clip comes from the AudioSource on the first effect prefab and plays
				// only for the owner team.
				SoundManager.PlaySE(param.casterChar.specaFx[0].GetComponent<AudioSource>().clip);
			}
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	public static IEnumerator Speca210(SpecaBehaviour speca, Params param)
	{
		int time = 7 + param.caster.status.INT * 5 / 7;

		yield return ApplyMusicEffect(speca, param, (target, level) => 
		{
			// The level is ignored here, so every target gets both critical effects.
			SpecaRandomCritical.Apply(target, 2, BattleManager.CALC_TIME(170));
			SpecaDefenseCritical.Apply(target, 1, BattleManager.CALC_TIME(170));
		});

		speca.SetCooldownTime(time);
	}
}
