/// <summary>
/// Graze chance up by 15 per level, so more critical hits are dodged.
/// </summary>
public sealed class SpecaDefenseCritical : Buff
{
	public static void Apply(BattleActor target, int level, float time)
	{
		target.AddBuff<SpecaDefenseCritical>(null, 15 * level, time);
	}

	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraGrazeChance += amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists) return;
		victim.status.extraGrazeChance -= amount;
		base.OnDestroy();
	}
}
