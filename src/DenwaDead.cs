/// <summary>
/// Kills its holder when the effect ends, with the caster credited. This happens only where the
/// caster is under control.
/// </summary>
public sealed class DenwaDead : BuffEffect {
	
	protected override void OnDestroy() {
		if(caster.isUnderControl) {
			victim.Die(caster);
		}
	}
}
