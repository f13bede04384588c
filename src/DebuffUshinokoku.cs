/*
 * A curse countdown. It removes 3 speed and shows a number on the party HP display that counts
 * down in 3-second steps, flickering and changing color in the final three steps. It ends early if
 * the caster or victim dies, and on natural expiry it can kill the victim.
 */
using UnityEngine;

public sealed class DebuffUshinokoku : Debuff
{
	/// <summary>
	/// Counts the remaining 3-second steps, rounded up. For example, 7.5 s left gives 3, 6.0 s
	/// gives 2, and 0.1 s gives 1.
	/// </summary>
	int countRemain { get { return Mathf.CeilToInt(timeRemain / 3f); } }

	int lastCount;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		lastCount = countRemain;
		victim.status.extraSPD -= 3;
		victimParty.partyHP.parseeCount.text = lastCount.ToString();
		victimParty.partyHP.parseeCount.applyGradient = true;
		victimParty.partyHP.parseeCount.gradientTop = JALDADOR.Utils.ColorRGB(114, 220, 255);
		victimParty.partyHP.parseeCount.gradientBottom = JALDADOR.Utils.ColorRGB(148, 6, 255);
		victimParty.partyHP.parseeCount.transform.localScale = Vector3.one * 2f;
		// The number pops in at double size and eases back to normal size over one second. The
		// same pop repeats at each change of count.
		TweenScale.Begin(victimParty.partyHP.parseeCount.gameObject, 1f, Vector3.one).method = UITweener.Method.EaseOut;
		onUpdate += OnUpdate;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraSPD += 3;
		victimParty.partyHP.parseeCount.text = "";
		base.OnDestroy();
		// Natural expiry is fatal when the caster is under control, but a dispel spares the
		// victim.
		if(caster.isUnderControl && !victim.isDead && !isDispeled)
			victim.Die();
	}

	void OnUpdate()
	{
		if(!caster.isAlive || !victim.isAlive)
		{
			Dismiss();
			return;
		}
		int currentCount = countRemain;
		if(currentCount <= 3)
			victimParty.partyHP.parseeCount.applyGradient = Mathf.FloorToInt(BattleTime.time * (25 - 5 * currentCount)) % 2 == 0;
		if(currentCount < lastCount)
		{
			lastCount = currentCount;
			victimParty.partyHP.parseeCount.text = currentCount.ToString();
			victimParty.partyHP.parseeCount.transform.localScale = Vector3.one * 2f;
			TweenScale.Begin(victimParty.partyHP.parseeCount.gameObject, 1f, Vector3.one).method = UITweener.Method.EaseOut;
			if(currentCount <= 3)
			{
				victimParty.partyHP.parseeCount.gradientTop = JALDADOR.Utils.ColorRGB(218, 40, 139);
				victimParty.partyHP.parseeCount.gradientBottom = JALDADOR.Utils.ColorRGB(255, 112, 186);
			}
		}
	}
}
