/*
 * Makes the holder unable to attack normally while adding 18 ATK and 50 damage absorption. It also
 * switches the party's melee skill into its missing-power rampage mode and hides fellow members.
 * The caster's character model grows to eight times its size and sinks, over a one-unit tween.
 */
using UnityEngine;


public sealed class BuffMissingPower : UberBuff {
	private GameObject[] specaFx;
	private const float Size = 8f;
	
	protected override void OnInitialize() {
		specaFx = casterChar.specaFx;
		victim.dontAttack = true;
		base.OnInitialize();
		victim.status.extraATK += 18;
		victim.status.damageAbsorb += 50;
		victim.NotifyStatusUpdate();
		// Only parties that have a melee skill get the rampage mode, and the other effects apply
		// either way.
		if(victimParty.meleeSkill) {
			victimParty.meleeSkill.isMissingPower = true;
			victimParty.meleeSkill.Rampage(true);
		}
		victimParty.HideFellow(true);
		iTween.ScaleTo(casterChar.gameObject,iTween.Hash(new object[] {
			"scale",Vector3.one*Size,
			"time",1,
			"easetype",iTween.EaseType.easeInOutBounce
		}));
		// Moves only the local y coordinate, to -4, with the same bounce easing and timing as the
		// scale tween.
		iTween.MoveTo(casterChar.gameObject,iTween.Hash(new object[] {
			"islocal",true,
			"y",-4.0f,
			"time",1,
			"easetype",iTween.EaseType.easeInOutBounce
		}));
	}
}
