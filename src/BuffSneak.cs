/// <summary>
/// Cloak that sets dontAttack on the caster rather than the holder. It clears the flag only when no
/// other BuffDontAttack, BuffSneak or BuffMissingPower exists.
/// </summary>
public abstract class BuffSneak : BuffCloak {
	
	protected override void OnInitialize() {
		base.OnInitialize();
		caster.dontAttack = true;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		if(!this.IsExistOther<BuffDontAttack>() && !this.IsExistOther<BuffSneak>() && !this.IsExistOther<BuffMissingPower>()) {
			caster.dontAttack = false;
		}
		base.OnDestroy();
	}
}
