/// <summary>
/// A poison that lowers party regeneration by amount and plays the poison effect until the last
/// poison ends. It dismisses itself when the party enters base.
/// </summary>
public abstract class DebuffPoison : DebuffBase
{
	protected override void OnInitialize()
	{
		victimParty.onEnterBase += OnEnterBase;
		victimParty.regeneration -= amount;
		victimParty.poisonFx.Play();
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victimParty.onEnterBase -= OnEnterBase;
		victimParty.regeneration += amount;
		if(!IsExistOther<DebuffPoison>())
			victimParty.poisonFx.Stop();
	}

	void OnEnterBase()
	{
		Dismiss();
	}
}
