/// <summary>
/// Area-strike buff that adds 12 ATK, 10 RNG and 45 critical chance. While it lasts, every attack
/// by the holder's party also places DebuffBind on the target, with 1.0 as the last argument. All
/// of this is undone when the buff ends.
/// </summary>
public sealed class BuffInfraredMoon : BuffAttackAll {
	
	private void OnAttack(PartyBehaviour attacker,PartyBehaviour target,int damage,bool crit) {
		target.AddBuff<DebuffBind>(caster,0,1.0f);
	}
	
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 12;
		victim.status.extraRNG += 10;
		victim.status.extraCriticalChance += 45;
		victim.NotifyStatusUpdate();
		victimParty.onAttack += OnAttack;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraATK -= 12;
		victim.status.extraRNG -= 10;
		victim.status.extraCriticalChance -= 45;
		victim.NotifyStatusUpdate();
		victimParty.onAttack -= OnAttack;
		base.OnDestroy();
	}
}
