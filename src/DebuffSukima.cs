/// <summary>
/// A freeze that calls ExceptOther&lt;DebuffDontMove&gt; and then sends the party into base. On
/// removal, unless the game is over, it starts leaving base toward the pending move destination or
/// the followed target.
/// </summary>
public sealed class DebuffSukima : DebuffFreeze
{
	protected override void OnInitialize()
	{
		ExceptOther<DebuffDontMove>();
		base.OnInitialize();
		victimParty.EnterBase();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		base.OnDestroy();
		if(BattleManager.exists && !BattleManager.instance.isGameOver)
		{
			if(victimParty.moveState)
				victimParty.BeginExitBase(victimParty.moveState.destination);
			else if(victimParty.followState)
				victimParty.BeginExitBase(victimParty.followState.target.position);
		}
	}
}
