/// <summary>
/// Area-strike buff that adds 10 ATK and 25 graze chance, then takes them back when it ends. It
/// keeps the base class's empty outpost handling, so outposts are not hit.
/// </summary>
public sealed class BuffExpert : BuffAttackAll {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK += 10;
		victim.status.extraGrazeChance += 25;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraATK -= 10;
		victim.status.extraGrazeChance -= 25;
		victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}
