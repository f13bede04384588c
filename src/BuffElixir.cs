/// <summary>
/// Area-strike buff that adds 15 ATK, 15 INT and 5 RNG to its holder and removes them again when it
/// ends. Outposts in the strike take a flat 20 damage.
/// </summary>
public sealed class BuffElixir : BuffAttackAll {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 15;
		victim.status.extraINT += 15;
		victim.status.extraRNG += 5;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraATK -= 15;
		victim.status.extraINT -= 15;
		victim.status.extraRNG -= 5;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
	
	protected override void AttackOutpost(OutpostBehaviour target) {
		target.Damage(victim,20,false);
	}
}
