/*
 * Stat-lowering effects placed on a party. Debuff plays the party's shared debuff effect when one
 * starts, and stops it on destroy only when no other Debuff remains. Each concrete class subtracts
 * from the victim's status in OnInitialize and adds the same values back in OnDestroy, so the two
 * halves must stay symmetric. Multiplicative fireIntervalRate changes are undone with the inverse
 * operation. Teardown returns early once the battle manager is gone.
 */
using UnityEngine;

/// <summary>
/// Basic class of debuff
/// </summary>
public abstract class DebuffBase : BuffEffect
{
}

/// <summary>
/// Basic class of debuff
/// </summary>
public abstract class Debuff : DebuffBase
{
	protected override void OnInitialize()
	{
		// victimParty may be null, and then the shared effect is left alone.
		if (victimParty != null) {
			victimParty.debuffFx.Play();
		}
	}
	protected override void OnDestroy()
	{
		// The effect is shared by every Debuff on the party, so it keeps playing while another one
		// is still present.
		if (victimParty != null && !IsExistOther<Debuff>()) {
			victimParty.debuffFx.Stop();
		}
	}
}

/// <summary>
/// Decreased buff by ATK
/// </summary>
public sealed class DebuffATK : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		// The same amount is added back on destroy, so amount must not change while the debuff is
		// active.
		victim.status.extraATK -= amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		// This early return also skips base.OnDestroy, so the shared effect is not touched once
		// the battle is gone.
		if (!BattleManager.exists)
			return;

		victim.status.extraATK += amount;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Reduced buff by INT
/// </summary>
public sealed class DebuffINT : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraINT -= amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraINT += amount;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Reduced buff due to RNG
/// </summary>
public sealed class DebuffRNG : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraRNG -= amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraRNG += amount;

		base.OnDestroy();
	}
}

/// <summary>
/// Decreased buff by SPD
/// </summary>
public sealed class DebuffSPD : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraSPD -= amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraSPD += amount;

		base.OnDestroy();
	}
}

/// <summary>
/// Reduced buff by absorption power
/// </summary>
public sealed class DebuffAbsorb : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.damageAbsorb -= amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.damageAbsorb += amount;

		base.OnDestroy();
	}
}

/// <summary>
/// Stay time penalty effect
/// </summary>
public sealed class DebuffExitTime : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		// The penalty is a fixed 4 regardless of amount; destroy removes exactly 4.
		victimParty.exitTimePenalty += 4;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victimParty.exitTimePenalty -= 4;

		base.OnDestroy();
	}
}

/// <summary>
/// Medium cold influence buff
/// </summary>
public sealed class DebuffLingeringCold : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		// The fixed values here ignore amount.
		victim.status.extraATK -= 14;
		victim.status.extraSPD -= 3;

		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraATK += 14;
		victim.status.extraSPD += 3;

		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Slow effect of ice (frost)
/// </summary>
public sealed class DebuffColdsnap : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraSPD -= 3;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraSPD += 3;

		base.OnDestroy();
	}
}

/// <summary>
/// Choir master slowdown
/// </summary>
public sealed class DebuffChoirsMaster : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		// amount selects a tier from 1 to 3. Any other value changes nothing, and the matching
		// switch in OnDestroy then restores nothing.
		switch (amount) {
			case 1:
				victim.status.extraRNG -= 3;
				break;

			case 2:
				victim.status.extraATK -= 4;
				victim.status.extraRNG -= 5;
				break;

			case 3:
				victim.status.extraATK -= 8;
				victim.status.extraSPD -= 2;
				victim.status.extraRNG -= 6;
				break;
		}

		victimParty.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		// These cases must mirror the tiers in OnInitialize exactly.
		switch (amount) {
			case 1:
				victim.status.extraRNG += 3;
				break;

			case 2:
				victim.status.extraATK += 4;
				victim.status.extraRNG += 5;
				break;

			case 3:
				victim.status.extraATK += 8;
				victim.status.extraSPD += 2;
				victim.status.extraRNG += 6;
				break;
		}

		victimParty.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Genius pharmacist status decrease
/// </summary>
public sealed class DebuffTensaiYakusi : Debuff
{
	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraATK += 10;
		victim.status.extraINT += 5;
		victim.status.extraSPD += 2;
		victim.status.extraRNG += 2;
		victim.status.fireIntervalRate /= 1.4f;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>Princess laugh status decrease</summary>
public sealed class DebuffPrincessLaugh : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraATK -= 6;
		victim.status.extraSPD -= 2;
		victim.status.damageAbsorb -= 30;
		// Dividing by 0.75 raises the rate by a third, for example from 1.0 to about 1.333.
		// Multiplying by 0.75 on destroy brings it back.
		victim.status.fireIntervalRate /= 0.75f;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraATK += 6;
		victim.status.extraSPD += 2;
		victim.status.damageAbsorb += 30;
		victim.status.fireIntervalRate *= 0.75f;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Psychography
/// </summary>
public sealed class DebuffPsychography : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraRNG -= 4;
		// Dividing by 0.5 doubles the rate; destroy halves it again.
		victim.status.fireIntervalRate /= 0.5f;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraRNG += 4;
		victim.status.fireIntervalRate *= 0.5f;
		victim.NotifyStatusUpdate();

		base.OnDestroy();
	}
}

/// <summary>
/// Sizuha's spell card absorption decrease
/// </summary>
public sealed class DebuffSizuha : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.damageAbsorb -= 33;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.damageAbsorb += 33;

		base.OnDestroy();
	}
}

/// <summary>
/// Minori's spell card graze chance decrease
/// </summary>
public sealed class DebuffMinori : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraGrazeChance -= 33;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraGrazeChance += 33;

		base.OnDestroy();
	}
}

/// <summary>
/// Takeminakata
/// </summary>
public sealed class DebuffTakeminakata : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraSPD -= 4;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraSPD += 4;

		base.OnDestroy();

		// Only on the controlling client, and only if the victim is alive and this debuff was not
		// dispelled, its expiry hands off to a BuffTakeminakata on the victim that carries the
		// same amount.
		if (caster.isUnderControl && !victim.isDead && !isDispeled)
			victim.AddBuff<BuffTakeminakata>(caster, 0, amount);
	}
}

/// <summary>
/// Sermon debuff
/// </summary>
public sealed class DebuffOsekkyou : Debuff
{
	const float Interval = 3f;
	/// <summary>
	/// This is the time of the last tick and advances in steps of Interval.
	/// </summary>
	float lastTime;
	/// <summary>
	/// This counts completed ticks, each of which took 3 more from ATK and INT.
	/// </summary>
	int count;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		// The starting cost is 1 ATK, 1 INT and 2 SPD; each tick adds a further 3 to ATK and INT.
		victim.status.extraATK--;
		victim.status.extraINT--;
		victim.status.extraSPD -= 2;
		victim.NotifyStatusUpdate();
		// Entering base ends the debuff through OnEnterBase; the handler is unhooked on destroy.
		victimParty.onEnterBase += OnEnterBase;

		lastTime = BattleTime.time;
		onUpdate += OnUpdate;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		// This undoes the start plus every tick. For example, count 2 restores 1 + 6 = 7.
		victim.status.extraATK += 1 + 3 * count;
		victim.status.extraINT += 1 + 3 * count;
		victim.status.extraSPD += 2;
		victim.NotifyStatusUpdate();
		victimParty.onEnterBase -= OnEnterBase;
		// If the victim died while sermonised, the controlling client damages the victim's own
		// home base by 40 plus its COST.
		if (caster.isUnderControl && victim.isDead) {
			BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID].Damage(caster, 40 + victim.status.COST, false);
		}

		base.OnDestroy();
	}

	private void OnUpdate()
	{
		if (BattleTime.time - lastTime >= Interval) {
			// Adding Interval instead of resetting to the current time keeps ticks on a 3-second
			// grid from the start, for example start at 10 gives ticks at 13 and 16. A long stall
			// catches up one tick per frame.
			lastTime += Interval;
			count++;
			victim.status.extraATK -= 3;
			victim.status.extraINT -= 3;
			victim.NotifyStatusUpdate();
		}
	}
	private void OnEnterBase()
	{
		if (caster.isUnderControl) {
			// Damage the victim's own base when it enters the base
			BattleManager.instance.outposts[victim.teamID, OutpostBehaviour.HomebaseID].Damage(caster, 40 + victim.status.COST, false);
		}
		// Dismiss runs on every client, though only the controlling one deals the damage.
		Dismiss();
	}
}

/// <summary>
/// Capture web
/// </summary>
public sealed class DebuffCaptureWeb : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();

		victim.status.extraSPD -= 3;
		// fireIntervalRate is multiplied by 1.5 here and divided by 1.5 on destroy.
		victim.status.fireIntervalRate *= 1.5f;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists)
			return;

		victim.status.extraSPD += 3;
		victim.status.fireIntervalRate /= 1.5f;

		base.OnDestroy();
	}
}
