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
		BattleManager.instance.StartCoroutine(SummonEffectCoroutine(fxName, chara.transform.position, time));
	}

	static IEnumerator SummonEffectCoroutine(string fxName, Vector3 pos, float time)
	{
		var request = Resources.LoadAsync<GameObject>(fxName);
		yield return request;
		if (!request.asset) yield break;
		var fx = UnityEngine.Object.Instantiate((GameObject)request.asset, pos, Quaternion.identity);
		yield return new WaitForSeconds(time);
		if (fx) UnityEngine.Object.Destroy(fx);
	}

	/// <summary>
	/// 技名などの通常メッセージを術者の頭上に出す (ダメージ表示のラベルを使う).
	/// </summary>
	static void SkillMsgNormal(PartyBehaviour caster, BattleChar casterChar, string msg)
	{
		var display = NGUITools.AddChild(BattleManager.instance.hud.gameObject, caster.damageDisplay).GetComponent<DamageDisplay>();
		display.Initialize(caster, 0, false);
		display.label.text = msg;
	}

	/// <summary>
	/// 術者のパーティの持久力 (自然回復) を amount だけ上げる.
	/// 効果時間は同じ曲の Tactics_4_0 と同じく 7 + INT*5/7 秒.
	/// </summary>
	static void Remarried(PartyBehaviour caster, float amount)
	{
		caster.AddBuff<BuffRegene>(caster, (int)amount, 7 + caster.status.INT * 5 / 7);
	}

	/// <summary>
	/// 天候が良いときの効果: target の ATK +10 と SPD +2 を duration 秒.
	/// </summary>
	static void BuffPositive(PartyBehaviour caster, BattleActor target, int duration)
	{
		target.AddBuff<BuffATK>(caster, 10, duration);
		target.AddBuff<BuffSPD>(caster, 2, duration);
	}
}
