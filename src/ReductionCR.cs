/// <summary>
/// Critical chance down; amount is the value subtracted, as the game data gives it.
/// </summary>
public sealed class ReductionCR : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraCriticalChance -= amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists) return;
		victim.status.extraCriticalChance += amount;
		base.OnDestroy();
	}
}
