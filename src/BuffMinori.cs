/// <summary>
/// Regeneration buff that adds a fixed 35 on top of the amount added by BuffRegene. The 35 is taken
/// back before the base class removes its own amount.
/// </summary>
public sealed class BuffMinori : BuffRegene {
	protected override void OnInitialize() {
		base.OnInitialize();
		victimParty.regeneration += 35;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		this.victimParty.regeneration -= 35;
		base.OnDestroy();
	}
}
