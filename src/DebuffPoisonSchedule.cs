/// <summary>
/// A poison that also removes 2 speed and gives it back before the base poison teardown. Three
/// further classes reuse DebuffPoison unchanged.
/// </summary>
public sealed class DebuffSwordFreezer : DebuffPoison
{
	protected override void OnInitialize()
	{
		base.OnInitialize();
		victim.status.extraSPD -= 2;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victim.status.extraSPD += 2;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}

public sealed class DebuffLilyBlack : DebuffPoison {}

public sealed class DebuffMediPoison : DebuffPoison {}

public sealed class DebuffBugStorm : DebuffPoison {}
