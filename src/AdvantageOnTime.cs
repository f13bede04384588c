/// <summary>
/// Fires sooner: the fire interval is shortened by amount percent.
/// </summary>
public sealed class AdvantageOnTime : Buff
{
	float rate;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		rate = 1f - amount * 0.01f;
		victim.status.fireIntervalRate *= rate;
	}

	protected override void OnDestroy()
	{
		if (!BattleManager.exists) return;
		victim.status.fireIntervalRate /= rate;
		base.OnDestroy();
	}
}
