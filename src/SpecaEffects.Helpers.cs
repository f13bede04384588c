/*
 * Building blocks for speca coroutines, which follow one order: aim the battle camera, wait, apply
 * the effect, wait DefaultEffectTime, then set the speca's cooldown. Every peer runs the coroutine
 * for the camera and the timing. Only the peer whose caster isUnderControl applies buffs, damage
 * or healing and spawns fx through InstantiateSpecaFxOverNetwork.
 */
using System.Collections;
using UnityEngine;

public static partial class SpecaEffects
{
	/// <summary>
	/// 攻撃スペカの演出と、メンバーごとのバフ付与の間隔に使う待ち時間 (DefaultEffectTime より長い).
	/// </summary>
	const float LongEffectTime = 3f;

	/// <summary>
	/// 名前で指定したエフェクトを chara の足元に time 秒だけ出す. 見た目だけなので全端末で呼ばれる.
	/// 見つからないエフェクトは出さない.
	/// </summary>
	static void SummonEffect(string fxName, BattleChar chara, float time)
	{
		// A static class owns no coroutines, so BattleManager runs this one. The position is read
		// now, so the effect does not follow chara.
		BattleManager.instance.StartCoroutine(SummonEffectCoroutine(fxName, chara.transform.position, time));
	}

	static IEnumerator SummonEffectCoroutine(string fxName, Vector3 pos, float time)
	{
		var request = Resources.LoadAsync<GameObject>(fxName);
		yield return request;
		if (!request.asset) yield break;
		var fx = UnityEngine.Object.Instantiate((GameObject)request.asset, pos, Quaternion.identity);
		yield return new WaitForSeconds(time);
		// Checks first because the object may already have been destroyed.
		if (fx) UnityEngine.Object.Destroy(fx);
	}

	/// <summary>
	/// 技名などの通常メッセージを術者の頭上に出す (ダメージ表示のラベルを使う).
	/// </summary>
	static void SkillMsgNormal(PartyBehaviour caster, BattleChar casterChar, string msg)
	{
		var display = NGUITools.AddChild(BattleManager.instance.hud.gameObject, caster.damageDisplay).GetComponent<DamageDisplay>();
		display.Initialize(caster, 0, false);
		// msg is written after Initialize, so it is the text that stays.
		display.label.text = msg;
	}

	/// <summary>
	/// 天候が良いときの効果: target の ATK +10 と SPD +2 を duration 秒.
	/// </summary>
	static void BuffPositive(PartyBehaviour caster, BattleActor target, int duration)
	{
		target.AddBuff<BuffATK>(caster, 10, duration);
		target.AddBuff<BuffSPD>(caster, 2, duration);
	}

	/// <summary>
	/// 術者のパーティに T を duration 秒かける自己強化スペカ (NightBirdSpeca と同じ流れ).
	/// 再詠唱は効果が切れるころ (duration 秒後) から.
	/// </summary>
	static IEnumerator SelfBuff<T>(SpecaBehaviour speca, Params param, int amount, int duration) where T : BuffEffect
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistSelf, true);
		battleCamera.SetPos(param.caster.position);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<T>(param.caster, amount, duration);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(duration);
	}

	/// <summary>
	/// 範囲内の対象にダメージ (AliceDollBombBehaviour と同じく、砦には別の小さい値) とヒットの演出 specaFx[0].
	/// 操作している側だけが呼ぶ.
	/// </summary>
	static void SpecaDamage(Params param, int partyDamage, int outpostDamage)
	{
		// The index of casterChar in the caster's party, which picks whose specaFx the hit effect
		// comes from.
		int charIndex = param.caster.GetCharIndex(param.casterChar);
		foreach (BattleActor target in param.targets)
		{
			// Targets may have been destroyed or died since they were picked.
			if (!target || !target.isAlive) continue;
			// Example: partyDamage 40 with outpostDamage 10 deals 10 to an OutpostBehaviour and 40
			// to any other target.
			target.Damage(param.caster, target is OutpostBehaviour ? outpostDamage : partyDamage, false);
			param.caster.InstantiateSpecaFxOverNetwork(charIndex, 0, target.position, Quaternion.identity, true);
		}
	}

	/// <summary>
	/// 範囲内の味方を amount 回復して演出 specaFx[0] を出す回復スペカ.
	/// </summary>
	static IEnumerator AreaHeal(SpecaBehaviour speca, Params param, int amount)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistWide, true);
		battleCamera.SetPos(param.caster.position);

		yield return new WaitForSeconds(0.25f);

		if (param.caster.isUnderControl)
		{
			int charIndex = param.caster.GetCharIndex(param.casterChar);
			foreach (BattleActor target in param.targets)
			{
				target.Heal(param.caster, amount);
				param.caster.InstantiateSpecaFxOverNetwork(charIndex, 0, target.position, Quaternion.identity, true);
			}
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);
	}

	/// <summary>
	/// 狙った地点へカメラを向け、範囲内の敵に術のダメージを与える攻撃スペカ.
	/// </summary>
	static IEnumerator AreaDamage(SpecaBehaviour speca, Params param, int partyDamage, int outpostDamage)
	{
		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		{
			battleCamera.SetDistance(CamDistWide, true);
			// Aims at the targeted point, direction times distance from the caster.
			battleCamera.SetPos(param.caster.position + param.direction * param.distance);

			yield return new WaitForSeconds(0.25f);

			if (param.caster.isUnderControl)
				SpecaDamage(param, partyDamage, outpostDamage);

			yield return new WaitForSeconds(DefaultEffectTime);
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	/// <summary>
	/// 範囲内の敵に T をかける弱体スペカ. 効果時間は MakeSpecaYakujinSama と同じく baseTime に INT の差の半分を足し (最短 5 秒)、
	/// 再詠唱はいちばん長い効果時間のあと.
	/// </summary>
	static IEnumerator AreaDebuff<T>(SpecaBehaviour speca, Params param, int baseTime) where T : BuffEffect
	{
		float cooldown = InstantCoolDown;

		BattleCamera battleCamera = BattleManager.instance.battleCamera;
		battleCamera.SetDistance(CamDistWide, true);
		battleCamera.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.25f);

		int charIndex = param.caster.GetCharIndex(param.casterChar);
		foreach (BattleActor target in param.targets)
		{
			// Integer division truncates toward zero. With baseTime 10 and caster INT 30, the time
			// is 15 against INT 20, 14 against INT 21, and the 5-second floor against INT 50,
			// since 10 - 10 = 0.
			int time = Mathf.Max(5, baseTime + (param.caster.status.INT - target.status.INT) / 2);
			// Computed on every peer, not only the controlling one, so all peers set the same
			// cooldown.
			cooldown = Mathf.Max(cooldown, time);
			if (param.caster.isUnderControl)
			{
				// Debuffs carry an amount of 0; only their duration varies.
				target.AddBuff<T>(param.caster, 0, time);
				param.caster.InstantiateSpecaFxOverNetwork(charIndex, 0, target.position, Quaternion.identity, true);
			}
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(cooldown);
	}
}
