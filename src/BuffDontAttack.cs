/// <summary>
/// Sets dontAttack on its holder and clears it only when no other BuffDontAttack, BuffSneak or
/// BuffMissingPower exists.
/// </summary>
public abstract class BuffDontAttack : BuffBase {
	
	protected override void OnInitialize() {
		victim.dontAttack = true;
	}
	
	protected override void OnDestroy() {
		if(!this.IsExistOther<BuffDontAttack>() && !this.IsExistOther<BuffSneak>() && !this.IsExistOther<BuffMissingPower>()) {
			victim.dontAttack = false;
		}
	}
}
