/*
 * Area-strike buff that adds 3 RNG, cloaks the holder's party and makes it taunt an enemy party.
 * The target is refreshed every 3 seconds of battle time. The auto-attack target from before the
 * buff is saved and put back when it ends. Cloak and taunt end only if no other BuffCloak or
 * DebuffTaunt keeps them going.
 */
using UnityEngine;
using System.Linq;


public sealed class BuffInvoluntaryBullet : BuffAttackAll {
	private PartyBehaviour lastAutoAttackTarget;
	private const float UpdateInterval = 3.0f;
	private float nextUpdateTime = 0.0f;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		// Saved before UpdateTauntTarget overwrites it, so the old target can be restored on
		// destroy.
		lastAutoAttackTarget = victimParty.autoAttack.target;
		victim.status.extraRNG += 3;
		victim.NotifyStatusUpdate();
		victimParty.BeginCloak();
		UpdateTauntTarget();
		onUpdate += OnUpdate;
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.extraRNG -= 3;
		victim.NotifyStatusUpdate();
		this.victimParty.autoAttack.target = lastAutoAttackTarget;
		if(!this.IsExistOther<BuffCloak>()) {
			victimParty.EndCloak();
		}
		if(!this.IsExistOther<DebuffTaunt>()) {
			victimParty.EndTaunt();
		}
		base.OnDestroy();
	}
	
	private void OnUpdate() {
		if(BattleTime.time < nextUpdateTime) {
			return;
		}
		UpdateTauntTarget();
	}
	
	private void UpdateTauntTarget() {
		// The next refresh is scheduled even when no enemy is found, so a failed search is retried
		// after 3 seconds rather than every frame.
		nextUpdateTime = BattleTime.time+UpdateInterval;
		// Takes the first listed party from another team, with no distance or selectability check.
		// If none exists, the previous target and taunt stay in place.
		PartyBehaviour party = victim.otherParties.Where(o => o.party.teamID != victim.teamID).Select(o => o.party).FirstOrDefault();
		if(party) {
			victimParty.autoAttack.target = party;
			victimParty.BeginTaunt(party);
		}
	}
}
