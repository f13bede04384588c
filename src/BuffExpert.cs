public sealed class BuffExpert : BuffAttackAll {
	/// <summary>
	/// The added values must match the ones taken away in OnDestroy, or the stats drift each time.
	/// </summary>
	protected override void OnInitialize() {
		base.OnInitialize();
		base.victim.status.extraATK += 10;
		base.victim.status.extraGrazeChance += 25;
		base.victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		base.victim.status.extraATK -= 10;
		base.victim.status.extraGrazeChance -= 25;
		base.victim.NotifyStatusUpdate();
		base.OnDestroy();
	}
}
