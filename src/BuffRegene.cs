/// <summary>
/// Adds its amount to the party's regeneration and plays the regeneration effect. The effect is
/// stopped only when no other BuffRegene remains.
/// </summary>
public class BuffRegene : BuffBase {
	protected override void OnInitialize() {
		victimParty.regeneration += amount;
		victimParty.regeneFx.Play();
	}
	
	protected override void OnDestroy() {
		victimParty.regeneration -= amount;
		if(!this.IsExistOther<BuffRegene>()) {
			victimParty.regeneFx.Stop();
		}
	}
}
