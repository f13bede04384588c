/// <summary>
/// The base class for taunts. It calls ExceptOther&lt;DebuffTaunt&gt; on start and ends the party's
/// taunt on removal.
/// </summary>
public abstract class DebuffTaunt : DebuffBase
{
	protected override void OnInitialize()
	{
		ExceptOther<DebuffTaunt>();
	}

	protected override void OnDestroy()
	{
		victimParty.EndTaunt();
	}
}
