/// <summary>
/// Cloak buff that adds 45 graze chance and 28 critical chance to its holder and removes them when
/// it ends.
/// </summary>
public sealed class BuffVisionary : BuffCloak {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraGrazeChance += 45;
		victim.status.extraCriticalChance += 28;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraGrazeChance -= 45;
		victim.status.extraCriticalChance -= 28;
		base.OnDestroy();
	}
}
