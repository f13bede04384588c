/// <summary>
/// Critical chance up by 10 per level.
/// </summary>
public static class SpecaRandomCritical
{
	public static void Apply(BattleActor target, int level, float time)
	{
		target.AddBuff<BuffCritical>(null, 10 * level, time);
	}
}
