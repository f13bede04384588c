public abstract class UberBuff : BuffBase
{
	protected override void OnInitialize()
	{
		// This buff kind gets none of the shared effects, so both methods skip it.
		if(this is BuffInvoluntaryBullet) return;
		BattleManager.instance.BeginUberFx();
		victimParty.uberFx.Play();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		if(this is BuffInvoluntaryBullet) return;
		BattleManager.instance.EndUberFx();
		// The party effect stops only after the last such buff ends.
		if(!IsExistOther<UberBuff>())
			victimParty.uberFx.Stop();
	}
}
