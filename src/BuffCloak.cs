/// <summary>
/// Cloaks the party, and uncloaks it only when no other BuffCloak remains, so cloak buffs can
/// overlap.
/// </summary>
public abstract class BuffCloak : BuffBase {
	
	protected override void OnInitialize() {
		victimParty.BeginCloak();
	}
	
	protected override void OnDestroy() {
		if(!this.IsExistOther<BuffCloak>()) {
			victimParty.EndCloak();
		}
	}
}
