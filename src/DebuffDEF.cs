/// <summary>
/// Defence down: damage absorption lowered by amount percent.
/// </summary>
public sealed class DebuffDEF : Debuff
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.damageAbsorb -= amount;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists) return;
		victim.status.damageAbsorb += amount;
		base.OnDestroy();
	}
}
