/// <summary>
/// Critical chance up by 10 per level.
/// </summary>
public sealed class SpecaRandomCritical : Buff
{
	public static void Apply(BattleActor target, int level, float time)
	{
		target.AddBuff<SpecaRandomCritical>(null, 10 * level, time);
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraCriticalChance += amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists) return;
		victim.status.extraCriticalChance -= amount;
		base.OnDestroy();
	}
}
