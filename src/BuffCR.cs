/// <summary>
/// Critical chance up by amount percent.
/// </summary>
public sealed class BuffCR : Buff
{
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
