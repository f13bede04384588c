/*
 * Swaps spell cards across teams. BuffSpecaReplace installs a ready copy of an enemy party
 * leader's spell card and effects on the caster's character. When it ends, it restores the
 * caster's own card and effects and dismisses a DebuffSpecaReplace on that enemy party.
 * DebuffSpecaReplace exposes amount as replacedCharIndex and detaches and destroys its effect.
 */
using UnityEngine;

public class DebuffSpecaReplace : BuffEffect
{
	GameObject fx;
	public int replacedCharIndex { get { return amount; } }

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		if(fx)
		{
			victimParty.RemoveFx(fx);
			GameObject.Destroy(fx);
		}
	}
}

public class BuffSpecaReplace : BuffEffect
{
	PartyBehaviour target;
	GameObject[] defaultFxList;
	SpecaBehaviour defaultSpeca;
	SpecaBehaviour replacedSpeca;
	float endTime;
	const float Duration = 15f;

	protected override void OnInitialize()
	{
		// With teams 0 and 1, the expression 1 - teamID selects the other team, and amount selects
		// the party within it.
		target = BattleManager.instance.parties[1 - caster.teamID, amount];
		var replaceChar = target.leaderChar;
		// The caster's own card and effects are saved so that OnDestroy can put them back.
		defaultFxList = casterChar.specaFx;
		defaultSpeca = casterChar.speca;
		if(replaceChar.speca)
		{
			replacedSpeca = JALDADOR.Utils.Instantiate(replaceChar.speca);
			replacedSpeca.enabled = true;
			replacedSpeca.SetCooldownTime(0f);
			// Two specific cards, identified by specaEffect, get their area adjusted for the
			// borrower.
			switch(replacedSpeca.specaEffect)
			{
			case "客星の明るすぎる夜":
				replacedSpeca.area.width_radius = 1f;
				replacedSpeca.area.offset = 3;
				break;
			case "三歩必殺":
				replacedSpeca.area.height_angle = 360f;
				break;
			}
		}
		else
		{
			// If the enemy leader has no card, an empty placeholder card is installed instead.
			replacedSpeca = new GameObject("Dummy Spell Card").AddComponent<SpecaBehaviour>();
			replacedSpeca.area = new SpecaBehaviour.SpecaArea();
			replacedSpeca.specaName = "";
			replacedSpeca.specaDesc = "";
		}
		casterChar.ReplaceSpeca(replacedSpeca);
		casterChar.specaFx = replaceChar.specaFx;
		if(caster.isUnderControl)
		{
			// The swap lasts at least 15 seconds. After that it ends on the first update where the
			// borrowed card's cooldownRatio has reached 1.
			endTime = BattleTime.time + Duration;
			onUpdate += OnUpdate;
		}
	}

	void OnUpdate()
	{
		if(BattleTime.time >= endTime && replacedSpeca.cooldownRatio >= 1f)
		{
			onUpdate -= OnUpdate;
			caster.DismissBuff<BuffSpecaReplace>(this);
		}
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		// The caster's own card comes back with its cooldown reset to zero.
		defaultSpeca.SetCooldownTime(0f);
		casterChar.ReplaceSpeca(defaultSpeca);
		casterChar.specaFx = defaultFxList;
		Destroy(replacedSpeca.gameObject);
		// The matching debuff on the enemy party is ended as well.
		var debuff = target.GetComponent<DebuffSpecaReplace>();
		if(debuff) debuff.Dismiss();
	}
}
