/*
 * Defines timed buff effects applied to a victim party. Most of them add fixed or amount-based
 * values to the victim's status in OnInitialize and subtract the same values in OnDestroy. Derived
 * classes call base.OnInitialize first and base.OnDestroy last, and most skip all cleanup once
 * BattleManager no longer exists. Classes derived from Buff share the party's buffFx: it starts on
 * each init and stops only when no other Buff is left. Some effects run periodic work through
 * onUpdate, or hook party events, only on the side where the caster isUnderControl.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Effects derived directly from BuffBase skip Buff's buffFx play and stop.
/// </summary>
public abstract class BuffBase : BuffEffect {}

public abstract class Buff : BuffBase {
	protected override void OnInitialize() {
		if (victimParty != null)
			victimParty.buffFx.Play();
	}
	
	
	protected override void OnDestroy() {
		// Other Buff instances still use the shared buffFx, so it stops only when none of them
		// remain.
		if (victimParty != null && ! this.IsExistOther<Buff>())
			victimParty.buffFx.Stop();
	}
}

public sealed class BuffATK : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += amount;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		// Returning here also skips base.OnDestroy, so buffFx is not stopped during this teardown.
		if (! BattleManager.exists) return;
		victim.status.extraATK -= amount;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffINT : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraINT += amount;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraINT -= amount;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffRNG : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraRNG += amount;
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraRNG -= amount;
		base.OnDestroy();
	}
}

public sealed class BuffSPD : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraSPD += amount;
	}
	
	protected override void OnDestroy() {
		victim.status.extraSPD -= amount;
		base.OnDestroy();
	}
}

public sealed class BuffAbsorb : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.damageAbsorb += amount;
	}

	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.damageAbsorb -= amount;
		base.OnDestroy();
	}
}

public sealed class BuffCritical : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraCriticalChance += amount;
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraCriticalChance -= amount;
		base.OnDestroy();
	}
}

public sealed class BuffDaikekkai : BuffBase {
	private GameObject fx = null;

	protected override void OnInitialize() {
		// The value is fixed at 70 and does not depend on amount.
		victim.status.damageAbsorb += 70;
	}

	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		// Removes the 70 absorb added in OnInitialize.
		victim.status.damageAbsorb -= 70;

		if (fx) UnityEngine.Object.Destroy(fx);
	}
}

public sealed class BuffKaritekuZe : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 10;
		victim.status.extraSPD += 2;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 10;
		victim.status.extraSPD -= 2;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffAsondeUp : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 35;
		victim.status.damageAbsorb += 33;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 35;
		victim.status.damageAbsorb -= 33;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffColdsnap : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.damageAbsorb += 40;
	}

	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.damageAbsorb -= 40;
		base.OnDestroy();
	}
}

public sealed class BuffChenDash : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraSPD += 3;
        victim.status.extraGrazeChance += 40;
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraSPD -= 3;
        victim.status.extraGrazeChance -= 40;
		base.OnDestroy();
	}
}

public sealed class BuffDanmakuKekkai : BuffBase {
	/// <summary>
	/// This is both the gap between pulses and the duration of the speed debuff each pulse applies,
	/// so each debuff lasts until the next pulse.
	/// </summary>
	private const float AttackInterval = 1.5f;
	private GameObject fx = null;
	private float nextAttackTime;
	private int seSwitch;
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.damageAbsorb -= 50;

		if (fx) {
			victimParty.RemoveFx(fx);
			UnityEngine.Object.Destroy(fx);
		}
		casterChar.speca.SetCooldownTime(0f);
	}

	private void OnUpdate() {
		// nextAttackTime starts at 0, so the first call fires at once.
		if (BattleTime.time < nextAttackTime) return;
		nextAttackTime = BattleTime.time + AttackInterval;
		// The next time is set before this check, so pulses skipped while in base are dropped, not
		// queued.
		if (victimParty.isInBase) return;

		// seSwitch alternates 1, 0, 1 and so on, so the sound plays on every second pulse.
		seSwitch = (seSwitch + 1) % 2;
		if (seSwitch == 0) SoundManager.PlaySE(fx.GetComponent<AudioSource>().clip);
		
		if (caster.isUnderControl) {
			// Squared distances are compared, so no square root is needed; a range of 4 compares
			// against 16.
			float sqrAttackRange = Mathf.Pow(victim.status.attackRange, 2f);
			// Targets parties of other teams that the victim's team can select and that are within
			// attack range; each gets the 3-point speed debuff and then 50 damage.
			foreach (var p in victim.otherParties.Where(o => o.party.teamID != victim.teamID && o.party.IsSelectable(victim.teamID) && o.sqrDistance < sqrAttackRange).Select(o => o.party)) {
				p.AddBuff<DebuffSPD>(victimParty, 3, AttackInterval);
				p.Damage(victimParty, 50);
			}
		}
	}
}

public sealed class BuffWriggleKick : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		if (victimParty.meleeSkill)
			victimParty.meleeSkill.Ready();
	}
}

public sealed class BuffOmoikane : Buff {
	private int leaderSpecaCostDiff;
	private int leaderSpecaCostAltDiff;
	private int fellowSpecaCostDiff;
	private int fellowSpecaCostAltDiff;

	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraINT += 3;
		victim.status.extraGrazeChance += 25;
		var p = victimParty;
		var leader = p.leaderChar;
		var fellow = p.fellowChar;
		// Lowers the cost by 2 but not below 2, and stores the change. Examples: cost 5 gives 3
		// (diff 2), cost 3 gives 2 (diff 1), and cost 1 gives 2 (diff -1, so the cost rises).
		leaderSpecaCostDiff = leader.speca.cost - Mathf.Max(2, leader.speca.cost - 2);
		leader.speca.cost -= leaderSpecaCostDiff;
		// Without specaAlt, the alt diff stays 0, and OnDestroy checks again before using it.
		if (leader.specaAlt) {
			leaderSpecaCostAltDiff = leader.specaAlt.cost - Mathf.Max(2, leader.specaAlt.cost - 2);
			leader.specaAlt.cost -= leaderSpecaCostAltDiff;
		}
		fellowSpecaCostDiff = fellow.speca.cost - Mathf.Max(2, fellow.speca.cost - 2);
		fellow.speca.cost -= fellowSpecaCostDiff;
		if (fellow.specaAlt) {
			fellowSpecaCostAltDiff = fellow.specaAlt.cost - Mathf.Max(2, fellow.specaAlt.cost - 2);
			fellow.specaAlt.cost -= fellowSpecaCostAltDiff;
		}
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		
		victim.status.extraINT -= 3;
		victim.status.extraGrazeChance -= 25;
		var p = victimParty;
		var leader = p.leaderChar;
		var fellow = p.fellowChar;
		// Adding back the stored diffs, instead of recomputing them, returns each cost to its
		// value before the buff.
		leader.speca.cost += leaderSpecaCostDiff;
		if (leader.specaAlt) leader.specaAlt.cost += leaderSpecaCostAltDiff;
		fellow.speca.cost += fellowSpecaCostDiff;
		if (fellow.specaAlt) fellow.specaAlt.cost += fellowSpecaCostAltDiff;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
		var mgr = BattleManager.instance;
		// Refreshes the HUD cost only for the owner team, and only when the focused actor is this
		// party.
		if (mgr.battleData.IsOwnerTeam(victim.teamID)) {
			var controller = GameObject.FindObjectOfType<ControllerBase>();
			if (controller) {
				var party = controller.focusedActor as PartyBehaviour;
				if (party && party == p) {
					mgr.hud.SetSpecaCost(party.leaderChar.specaCost);
				}
			}
		}
	}
}

public sealed class BuffAmenouzume : Buff {
	/// <summary>
	/// Used both as the delay before the Amaterasu buff is added and as that buff's duration.
	/// </summary>
	private const float AmaterasuTime = 12f;
	private float startTime;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraSPD += 1;
		victim.status.extraGrazeChance += 30;
		startTime = BattleTime.time;
		// The timer is registered only on the controlling side and only for a Yorihime caster.
		if (caster.isUnderControl) {
			if (casterChar.status.charID.type == CharType.Yorihime)
                onUpdate += OnUpdate;
		}
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraSPD -= 1;
		victim.status.extraGrazeChance -= 30;
		if (victim.GetComponent<BuffAmaterasuCaster>())
			victim.GetComponent<BuffAmaterasuCaster>().Dismiss();
		base.OnDestroy();
	}
	
	private void OnUpdate() {
		if (BattleTime.time - startTime >= AmaterasuTime) {
            // Unsubscribing first makes this fire once. The caster's character index travels in
            // the amount argument.
            onUpdate -= OnUpdate;
			victim.AddBuff<BuffAmaterasuCaster>(caster, caster.GetCharIndex(casterChar), AmaterasuTime);
		}
	}
}

public sealed class BuffAmaterasuCaster : UberBuff {
	private BattleChar actualCasterChar;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		// Here amount holds a character index, as BuffAmenouzume passes it, not a stat value.
		actualCasterChar = caster.GetCharByIndex(amount);
		actualCasterChar.SwapSpeca();
		SoundManager.PlaySE(actualCasterChar.specaFx[1].GetComponent<AudioSource>().clip);
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		// A second SwapSpeca toggles back the swap made in OnInitialize.
		actualCasterChar.SwapSpeca();
		base.OnDestroy();
	}
}

public sealed class BuffAmaterasu : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
        victim.status.extraGrazeChance += 50;
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
        victim.status.extraGrazeChance -= 50;
		base.OnDestroy();
	}
}

public sealed class BuffMoonRabit : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 5;
		victim.status.extraINT += 5;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 5;
		victim.status.extraINT -= 5;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffRapidShot : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraSPD += 3;
		// Applied as a product and undone by division, so the rate returns to its prior value
		// whatever other products were applied in between; for example, 1 becomes 0.6 and then 1
		// again.
		victim.status.fireIntervalRate *= 0.6f;
        victim.status.extraGrazeChance += 35;
        victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraSPD -= 3;
		victim.status.fireIntervalRate /= 0.6f;
        victim.status.extraGrazeChance -= 35;
        victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffHydroCamoUp : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		// Example: amount 15 gives ATK +8, RNG +3, SPD +2, absorb +40 and melee bonus +66.
		// OnDestroy uses the same expressions, so the same amount reverts them exactly.
		victim.status.extraATK += Mathf.CeilToInt(amount / 2f);
		victim.status.extraRNG += Mathf.CeilToInt(amount / 5f);
		victim.status.extraSPD += Mathf.CeilToInt(amount / 10f);
		victim.status.damageAbsorb += 20 * Mathf.CeilToInt(amount / 10f);
		victimParty.meleeDamageBonus += 33 * Mathf.CeilToInt(amount / 10f);
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= Mathf.CeilToInt(amount / 2f);
		victim.status.extraRNG -= Mathf.CeilToInt(amount / 5f);
		victim.status.extraSPD -= Mathf.CeilToInt(amount / 10f);
		victim.status.damageAbsorb -= 20 * Mathf.CeilToInt(amount / 10f);
		victimParty.meleeDamageBonus -= 33 * Mathf.CeilToInt(amount / 10f);
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffRabiesBite : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 12;
		victim.status.extraSPD += 3;
		victimParty.meleeDamageBonus += 25;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 12;
		victim.status.extraSPD -= 3;
		victimParty.meleeDamageBonus -= 25;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffEleckiter : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 10;
		victim.status.extraSPD += 3;
		victim.status.fireIntervalRate *= 0.75f;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 10;
		victim.status.extraSPD -= 3;
		victim.status.fireIntervalRate /= 0.75f;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class BuffRaiunKyokugyo : Buff {
	private GameObject fx;
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 10;
		victim.NotifyStatusUpdate();
		// meleeSkill may be absent, so it is checked first.
		if (victimParty.meleeSkill)
			victimParty.meleeSkill.Rampage(false);
		base.OnDestroy();
		// The effect is removed from the party's list and its particles are stopped; it is not
		// destroyed.
		if (fx) {
			victimParty.RemoveFx(fx);
			fx.GetComponentInChildren<ParticleSystem>().Stop();
		}
	}
}

public sealed class BuffSizuha : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
        victim.status.extraGrazeChance += 33;
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
        victim.status.extraGrazeChance -= 33;
		base.OnDestroy();
	}
}

public sealed class BuffGensokyoEngi : Buff {
	private GameObject fxPrefab;
	private float nextUpdateTime;
	private const float UpdateInterval = 1f;
	private const float PowerGain = 0.035714287f;
	
	protected override void OnInitialize() {
		this.ExceptOther<BuffGensokyoEngi>();
		base.OnInitialize();
		// This is the prefab spawned at the victim's position each time Invoke runs.
		fxPrefab = casterChar.specaFx[1];
		if (caster.isUnderControl) {
			// Periodic gains happen only on the controlling side; the first comes one interval
			// after initialization.
			nextUpdateTime = BattleTime.time + UpdateInterval;
			onUpdate += OnUpdate;
		}
	}
	
	private void OnUpdate() {
		if (BattleTime.time < nextUpdateTime) return;
		nextUpdateTime = BattleTime.time + UpdateInterval;
		BattleManager.instance.AddSpecaPower(caster.teamID, PowerGain);
	}

	/// <summary>
	/// 他のキャラクターのスペカに吸い付き、そのコストの半分のスペカパワーを得る.
	/// </summary>
	public void Invoke(int specaCost) {
		// The effect spawns on every side, but the power gain applies only where the caster is
		// under control.
		if (fxPrefab) Instantiate(fxPrefab, victim.position, Quaternion.identity);
		if (caster.isUnderControl)
			BattleManager.instance.AddSpecaPower(caster.teamID, specaCost * 0.5f);
	}
}

public sealed class BuffNazrin : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraINT += 2;
        victim.status.extraGrazeChance += 15;
		victim.NotifyStatusUpdate();
		if (caster.isUnderControl) {
			// Each other party's depop gives the caster's team 0.25 power while the caster is
			// alive.
			foreach (var p in BattleManager.instance.allParties.Where(p => p != caster))
				p.onDepop += OnPartyDead;
		}
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraINT -= 2;
        victim.status.extraGrazeChance -= 15;
		victim.NotifyStatusUpdate();
		if (caster.isUnderControl) {
			// The maximum is raised by 2 only when the buff ends without a dispel and with the
			// victim alive.
			if (! isDispeled && ! victim.isDead)
				BattleManager.instance.ChangeSpecaPowerMax(victim.teamID, 2);
			foreach (var p in BattleManager.instance.allParties.Where(p => p != caster))
				p.onDepop -= OnPartyDead;
		}
		base.OnDestroy();
	}

	private void OnPartyDead(PartyBehaviour party) {
		if (! caster.isDead)
			BattleManager.instance.AddSpecaPower(caster.teamID, 0.25f);
	}
}

public sealed class BuffOyajiJidai : Buff {
	private int absorbed;
	
	public int AbsorbDamage(int damage) {
		// Absorbs damage until the total reaches amount, and then passes damage through. Example
		// with amount 100: 60 returns 0, the next 60 returns 20, and a later 30 returns 30.
		if (absorbed >= amount) {
			return damage;
		} else {
			absorbed += damage;
			return Mathf.Max(0, absorbed - amount);
		}
	}
}

public sealed class BuffDainichiOther : Buff {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 6;
		victim.status.damageAbsorb += 20;
		victim.status.fireIntervalRate *= 0.75f;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if (! BattleManager.exists) return;
		victim.status.extraATK -= 6;
		victim.status.damageAbsorb -= 20;
		victim.status.fireIntervalRate /= 0.75f;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

/// <summary>
/// Has no status changes of its own; its only effect is Buff's shared buffFx play and stop.
/// </summary>
public sealed class BuffHeianNightmare : Buff {
	private GameObject fx;
}
