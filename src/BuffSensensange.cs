/// <summary>
/// Cloak buff that shortens the holder's fire interval to 75 percent and puts the melee skill into
/// missing-power rampage mode.
/// </summary>
public sealed class BuffSensensange : BuffCloak {
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.fireIntervalRate *= 0.75f;
		if(victimParty.meleeSkill) {
			victimParty.meleeSkill.isMissingPower = true;
			victimParty.meleeSkill.Rampage(true);
		}
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		// Dividing by 0.75 undoes the earlier multiply, for example 1.0 to 0.75 and back to 1.0.
		victim.status.fireIntervalRate /= 0.75f;
		// Rampage stays on if a BuffMissingPower still exists, because that buff also depends on
		// it.
		if(victimParty.meleeSkill && !this.IsExistOther<BuffMissingPower>()) {
			victimParty.meleeSkill.isMissingPower = false;
			victimParty.meleeSkill.Rampage(false);
		}
		base.OnDestroy();
	}
}
