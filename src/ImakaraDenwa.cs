/*
 * Sneak buff that slows its holder by 4 SPD. On the controlling side, it times how long the same
 * enemy party stays within range. After 5 seconds with one enemy, that enemy gets DenwaDead and
 * this buff dismisses itself. While the count runs, the caster's repop counter shows the seconds
 * left.
 */
using UnityEngine;
using System.Linq;


public sealed class ImakaraDenwa : BuffSneak {
	private float time;
	private PartyBehaviour lastTarget;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraSPD -= 4;
		if(caster.isUnderControl) {
			onUpdate += OnUpdate;
		}
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraSPD += 4;
		base.OnDestroy();
	}
	
	private void OnUpdate() {
		// A squared distance of 2.25 is a range of 1.5 units, and only the first listed enemy
		// inside it counts.
		PartyBehaviour target = victimParty.otherParties.Where(o => o.party.teamID != caster.teamID && o.sqrDistance <= 2.25f).Select(o => o.party).FirstOrDefault();
		// A different or missing enemy resets the count, so the 5 seconds must be spent next to
		// one target without a break.
		if(target && lastTarget == target) {
			time += BattleTime.deltaTime;
			if(time >= 5f) {
				onUpdate -= OnUpdate;
				// The caster's character index is passed along with the caster and a last argument
				// of 0.
				target.AddBuff<DenwaDead>(caster,caster.GetCharIndex(casterChar),0f);
				victimParty.DismissBuff<ImakaraDenwa>(this);
				this.caster.partyHP.SetRepopCount(0);
			}else {
				// The counter shows whole seconds left. For example, at 2.3 seconds the count is
				// 5-2 = 3.
				this.caster.partyHP.SetRepopCount(5-Mathf.FloorToInt(time));
			}
		}else {
			time = 0f;
			lastTarget = target;
			this.caster.partyHP.SetRepopCount(0);
		}
	}
}
