using System.Linq;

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
		// The party effect stops only after the last such buff ends; BuffInvoluntaryBullet, which
		// never started it, does not count.
		if(!GetComponents<UberBuff>().Any(b => b && b != this && !(b is BuffInvoluntaryBullet)))
			victimParty.uberFx.Stop();
	}
}
