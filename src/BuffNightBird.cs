/*
 * Turns the holder's party into a stationary biter that cannot attack normally and gains 100
 * damage absorption. Its own effect object is shown and fellow members are hidden. On the
 * controlling side, each update after the 1.5 second interval deals 20 damage to every close,
 * selectable enemy party. The party then heals 20 for each one hit and tells every peer over RPC
 * to play the bite effect and sound.
 */
using System;
using UnityEngine;
using System.Linq;


public sealed class BuffNightBird : BuffDontAttack {
	private const float AttackInterval = 1.5f;
	private SpecaFxNightBird fx;
	private float nextAttackTime;
	
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.damageAbsorb += 100;
		fx = JALDADOR.Utils.Instantiate<SpecaFxNightBird>(casterChar.specaFx[0]);
		victimParty.AddFx(fx.gameObject,true);
		SoundManager.PlaySE(fx.startSE);
		victimParty.HideFellow(true);
		nextAttackTime = BattleTime.time+AttackInterval;
		// Only the controlling side deals damage and heals, while the bite visuals reach the other
		// peers through the RPC.
		if(caster.isUnderControl) {
			onUpdate += OnUpdate;
		}
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			return;
		}
		victim.status.damageAbsorb -= 100;
		if(fx && fx.gameObject) {
			victimParty.RemoveFx(fx.gameObject);
			UnityEngine.Object.Destroy(fx.gameObject);
		}
		victimParty.HideFellow(false);
		base.OnDestroy();
	}
	
	private void OnUpdate() {
		if(BattleTime.time < nextAttackTime) {
			return;
		}
		int hitCount = 0;
		// A squared distance of 2 or less means the enemy is within about 1.41 units.
		foreach(PartyBehaviour item in victimParty.otherParties.Where(o => o.party.teamID != victim.teamID && o.party.IsSelectable(victim.teamID) && o.sqrDistance <= 2f).Select(o => o.party)) {
			hitCount++;
			item.Damage(victim,20,false);
		}
		// The timer resets only after a hit, so with no one in reach the check runs again every
		// frame. Hitting three parties heals 60.
		if(hitCount > 0) {
			nextAttackTime = BattleTime.time+AttackInterval;
			victim.Heal(victim,20*hitCount,false);
			JALDADOR.NetworkUtility.RPC(this,RPCMode.All,new Action(NightBirdAttack));
		}
	}
	
	[RPC]
	private void NightBirdAttack() {
		fx.biteFx.Play();
		SoundManager.PlaySE(fx.biteSE);
	}
}
