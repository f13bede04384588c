/*
 * Each sealed class here is a passive buff that changes its `victim`'s status in OnInitialize and
 * undoes the same change in OnDestroy, so every add or multiply must be exactly mirrored by a
 * subtract or divide. Buff康寧 is the exception: it acts once on `victimParty` and reverts nothing.
 */
using UnityEngine;


/// <summary>
/// 陰陽玉バフ 機先
/// </summary>
public sealed class Buff機先 : OnmyoBuff
{

	protected override void OnInitialize ()
	{
		victim.status.extraRNG += amount;
		// A 0.95 multiply (5% smaller interval) stacks multiplicatively with other buffs and is
		// undone by dividing by the same factor.
		victim.status.fireIntervalRate *= 0.95f;
	}
	protected override void OnDestroy ()
	{
		victim.status.extraRNG -= amount;
		victim.status.fireIntervalRate /= 0.95f;
	}
}


/// <summary>
/// 陰陽玉バフ 捷疾
/// </summary>
public sealed class Buff捷疾 : OnmyoBuff
{

	protected override void OnInitialize ()
	{
		victim.status.extraSPD += amount;
	}
	protected override void OnDestroy ()
	{
		victim.status.extraSPD -= amount;
	}
}


/// <summary>
/// 陰陽玉バフ 撃滅
/// </summary>
public sealed class Buff撃滅 : OnmyoBuff
{
	protected override void OnInitialize ()
	{
		// `amount` packs two values, two decimal digits for ATK below the hundreds: 1205 gives atk
		// 5 and absorb 12. This decodes correctly only while the ATK part stays in 0–99.
		var atk = amount % 100;
		var absorb = amount / 100;
		victim.status.extraATK += atk;
		victim.status.damageAbsorb += absorb;
	}
	protected override void OnDestroy ()
	{
		var atk = amount % 100;
		var absorb = amount / 100;
		victim.status.extraATK -= atk;
		victim.status.damageAbsorb -= absorb;
	}
}


/// <summary>
/// 陰陽玉バフ 康寧
/// </summary>
public sealed class Buff康寧 : OnmyoBuff
{
	protected override void OnInitialize ()
	{
		// Repop time is decreased once at start; OnDestroy leaves it as is, so removing this buff
		// does not restore it.
		victimParty.DecreaseRepopTime (amount);
	}
	protected override void OnDestroy ()
	{
	}
}
