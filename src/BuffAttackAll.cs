/*
 * Runs a delayed strike on every enemy near the buff's holder. It also keeps a copy of the
 * caster's first effect prefab on the holder's party for the whole life of the buff.
 * AttackCoroutine sends the AttackAll RPC to every peer to play the particles and a timed sound.
 * It then waits, and deals damage only on the machine running the coroutine. Subclasses change
 * what the strike does to parties and outposts.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


public abstract class BuffAttackAll : UberBuff {
	private GameObject fx;
	
	protected virtual void AttackParty(PartyBehaviour target,bool isCritical) {
		// The target computes the damage against the holder's party, and that call may change
		// isCritical through the ref argument before the attack is sent.
		int damage = target.CalcDamage(victimParty,ref isCritical);
		victimParty.Attack(target,damage,isCritical);
	}
	
	/// <summary>
	/// Empty by default, so outposts are skipped unless a subclass overrides this.
	/// </summary>
	protected virtual void AttackOutpost(OutpostBehaviour target) {
	}
	
	protected override void OnInitialize() {
		base.OnInitialize();
		// The strike effect is the caster's first effect prefab, carried by the holder.
		fx = UnityEngine.Object.Instantiate(casterChar.specaFx[0]);
		victimParty.AddFx(fx,false);
	}
	
	protected override void OnDestroy() {
		if(!BattleManager.exists) {
			// With no BattleManager left, all cleanup is skipped, including the base class's.
			return;
		}
		if(fx) {
			victimParty.RemoveFx(fx);
			if(this.victim.isAlive) {
				// A living holder's effect gets an AutoDestroyParticle component instead of being
				// destroyed at once, while a dead holder's effect is destroyed immediately.
				fx.AddComponent<AutoDestroyParticle>();
			}else{
				UnityEngine.Object.Destroy(fx);
			}
		}
		base.OnDestroy();
	}
	
	public IEnumerator AttackCoroutine(bool isCritical) {
		JALDADOR.NetworkUtility.RPC(this,RPCMode.All,new Action(AttackAll));
		float strikeTime = BattleTime.time+1.25f;
		// Waits 1.25 seconds of battle time, and longer while the holder's party is freezing. If
		// the holder is gone or dead before the strike, it ends without hitting anything.
		while(BattleTime.time < strikeTime || victimParty.isFreezing) {
			if(!victim || !victim.isAlive) {
				yield break;
			}
			yield return null;
		}
		// The range is squared so each distance can be checked with sqrMagnitude and no square
		// root; for example, range 3 gives 9.
		float sqrAttackRange = Mathf.Pow(victim.status.attackRange,2);
		// A target must not be a creature, must be on another team, and must be selectable by the
		// holder's team. It must also lie strictly inside the attack range.
		IEnumerable<BattleActor> targets = BattleManager.instance.allActors.Where(delegate(BattleActor a) {
			if(a is CreatureBehaviour) {
				return false;
			}
			if(a.teamID == this.victim.teamID) {
				return false;
			}
			if(!a.IsSelectable(this.victim.teamID)) {
				return false;
			}
			return (a.position-this.victim.position).sqrMagnitude < sqrAttackRange;
		});
		foreach(BattleActor actor in targets) {
			if(actor is PartyBehaviour) {
				AttackParty(actor as PartyBehaviour,isCritical);
			}else if(actor is OutpostBehaviour) {
				AttackOutpost(actor as OutpostBehaviour);
			}
		}
	}
	
	[RPC]
	private void AttackAll() {
		float startDelay = 0f;
		ParticleSystem[] particleSystems = fx.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem particleSystem in particleSystems) {
			// Each pass overwrites startDelay, so the sound waits on the delay of the last
			// particle system in the list.
			startDelay = particleSystem.startDelay;
			particleSystem.Play();
		}
		StartCoroutine(SECoroutine(startDelay));
	}
	
	private IEnumerator SECoroutine(float fxStartTime) {
		float seTime = BattleTime.time+fxStartTime;
		// Like the strike, the sound waits longer while the party is freezing and is dropped if
		// the holder dies or disappears.
		while(BattleTime.time < seTime || victimParty.isFreezing) {
			if(!victim || !victim.isAlive) {
				yield break;
			}
			yield return null;
		}
		SoundManager.PlaySE(fx.GetComponent<AudioSource>().clip);
	}
}
