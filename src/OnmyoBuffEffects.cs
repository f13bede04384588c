/*
 * Three status buffs, each adding its amount to one of the victim's stats on initialize and
 * subtracting the same amount on destroy, so the stat returns to its earlier value; the ATK and
 * INT buffs also call NotifyStatusUpdate, the absorb buff does not.
 */
using UnityEngine;

public abstract class OnmyoBuff : BuffEffect
{

}

public sealed class Buff勇武 : OnmyoBuff
{
	protected override void OnInitialize()
	{
		victim.status.extraATK += amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		victim.status.extraATK -= amount;
		victim.NotifyStatusUpdate();
	}
}

public sealed class Buff堅牢 : OnmyoBuff
{
	protected override void OnInitialize()
	{
		victim.status.damageAbsorb += amount;
	}

	protected override void OnDestroy()
	{
		victim.status.damageAbsorb -= amount;
	}
}

public sealed class Buff叡智 : OnmyoBuff
{
	protected override void OnInitialize()
	{
		victim.status.extraINT += amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		victim.status.extraINT -= amount;
		victim.NotifyStatusUpdate();
	}
}
