/// <summary>
/// Forces the victim's auto-attack and taunt onto the caster and restores the earlier auto-attack
/// target on removal. It ends itself when the victim's team can no longer select the caster.
/// </summary>
public sealed class DebuffSanzugawa : DebuffTaunt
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
