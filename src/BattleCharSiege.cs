/*
 * Keeps a party laying siege to an outpost: it charges a gauge over time and strikes the outpost
 * once the gauge is full. Initialize must run first, because it stores the target that Start and
 * Update use. While the siege runs, the party is revealed and its auto attack and active skills
 * are frozen every frame. Other code can lower the charge through Disturb and can watch isDone.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 拠点攻城中ステート.
/// </summary>
public sealed class BattleCharSiege
	: ExclusiveBattleCharState
{
	public bool isDone
	{
		get;
		private set;
	}

	/// <summary>
	/// Seconds of unmodified charging needed to fill the gauge; chargedRatio divides by it to give
	/// 0..1.
	/// </summary>
	const float SiegeChargeMax = 5f;

	OutpostBehaviour target;
	float charged;

	public float chargedRatio
	{
		get { return charged / SiegeChargeMax; }
	}

	public void Initialize(OutpostBehaviour target)
	{
		this.target = target;
		target.Siege();
		party.AssignExclusiveState(this);
		party.leaderChar.mainAnimator.SetBool("moving", false);
		party.fellowChar.mainAnimator.SetBool("moving", false);
	}

	public override void ExitState()
	{
		party.partyHP.SetSiegeGauge(0f);
		if (currentChar && currentChar.mainAnimator)
		{
			currentChar.mainAnimator.Play("wait");
			currentChar.mainAnimator.SetFloat("charge", 0f);
		}
		DestroyImmediate(this);
	}

	/// <summary>
	/// The amount is a fraction of the full gauge. Example: 0.2 removes 1 of the 5 units. The
	/// result never drops below zero.
	/// </summary>
	public void Disturb(float amount)
	{
		charged = Mathf.Max(0f, charged - SiegeChargeMax * amount);
	}

	IEnumerator Start()
	{
		if (currentChar)
		{
			currentChar.mainAnimator.SetTrigger("siege");
		}

		while (true)
		{
			if (party.isUnderControl)
			{
				// A controlled party that loses control or leaves follow range ends the siege
				// without striking.
				if (!party.isControllable || !party.followState.isInRange)
				{
					isDone = true;
					yield break;
				}
			}

			party.Reveal();
			party.autoAttack.Reset(); // フリーズさせる

			var skillComponents = party.GetComponents<ActiveSkill>();
			for (int i = 0; i < skillComponents.Length; i++)
			{
				var skill = skillComponents[i];
				skill.Exhaust(); // フリーズさせる
			}

			if (charged < SiegeChargeMax) // 攻城ゲージがすべて溜まるまで繰り返し
			{
				// A protected target charges at half speed, and siegeSpeedBonus then adds a
				// percentage. Example: deltaTime 0.02, protected, bonus 20 gives 0.01 + 0.002 =
				// 0.012.
				float delta = target.isProtected ? BattleTime.deltaTime * 0.5f : BattleTime.deltaTime;
				delta += delta * (party.siegeSpeedBonus / 100f);
				charged = Mathf.Clamp(charged + delta, 0f, SiegeChargeMax);

				float ratio = chargedRatio;
				party.partyHP.SetSiegeGauge(ratio);
				if (currentChar)
				{
					currentChar.mainAnimator.SetFloat("charge", ratio);
				}
			}
			else
			{
				party.partyHP.SetSiegeGauge(1f);
				// Only the controlling side applies the hit. Iron wall absorbs a full charge
				// instead of damage. A heian nightmare buff on the target is moved onto the party
				// as a debuff lasting 7.5.
				if (party.isUnderControl)
				{
					if (target.ironwall > 0) // 鉄壁状態なら打ち消す
					{
						target.BreakIronWall();
					}
					else // ダメージを受ける
					{
						var isCritical = false;
						var damage = target.CalcDamage(party, ref isCritical);
						target.Damage(party, damage, isCritical);
					}

					var nightmare = target.GetComponent<BuffHeianNightmare>();
					if (nightmare)
					{
						target.DismissBuff<BuffHeianNightmare>(nightmare);
						party.AddBuff<DebuffHeianNightmare>(nightmare.caster, nightmare.amount, 7.5f);
					}
				}

				break;
			}

			yield return null;
		}

		// 脱出演出.
		yield return new WaitForSeconds(0.5f);

		isDone = true;
	}

	void Update()
	{
		// Calls Siege on the target every frame for as long as this state exists.
		target.Siege();
	}
}
