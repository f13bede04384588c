/// <summary>
/// A taunt that points the victim's auto-attack and taunt at the caster. On removal it restores the
/// previous auto-attack target. It dismisses itself once the victim's team can no longer select the
/// caster.
/// </summary>
public sealed class DebuffAsondeTaunt : DebuffTaunt
{
	PartyBehaviour lastAutoAttackTarget;

	protected override void OnInitialize()
	{
		base.OnInitialize();
		lastAutoAttackTarget = victimParty.autoAttack.target;
		victimParty.autoAttack.target = caster;
		victimParty.BeginTaunt(caster);
		onUpdate += OnUpdate;
	}

	protected override void OnDestroy()
	{
		if(!BattleManager.exists) return;
		victimParty.autoAttack.target = lastAutoAttackTarget;
		base.OnDestroy();
	}

	void OnUpdate()
	{
		if(!caster.IsSelectable(victim.teamID))
			Dismiss();
	}
}
