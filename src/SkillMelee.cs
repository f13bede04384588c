/*
 * Lands contact hits each update, only while under control, on enemies within a squared radius,
 * and on any party when autoAttack is in panic. Without isMissingPower only the first match is
 * hit; with it, every match inside the wider radius is hit and knocked back. DoDamage combines
 * ATK-based damage with buff-driven extras, then broadcasts the hit effect. A victim whose melee
 * skill is ready is asked to CrossCounter, which calls DoDamage back on the attacker.
 */
using System;
using System.Linq;
using UnityEngine;
using JALDADOR;

[SkillType(SkillType.格闘)]
public sealed partial class SkillMelee : ActiveSkill
{
    /// <summary>
    /// These are squared radii compared against sqrDistance, meaning ranges of 1, 1.5 and 2.5
    /// units.
    /// </summary>
    const float SqrMeleeRange = 1f;
    const float SqrRampageRange = 2.25f;
    const float SqrMissingRange = 6.25f;
    float damageRate;
    float damageGuaranteed;
    GameObject fxPrefab;
    public bool isMissingPower;

	public SkillMelee() { }

	protected override float chargeMax {
		get { return isRampage ? 3 : 20 - 5 * level; }
	}

	protected override void ChangeLevel(int newLevel)
	{
		damageRate = 1.2f + 0.3f * newLevel;
		damageGuaranteed = 10 + 20 * newLevel;
		fxPrefab = party.meleePrefab[newLevel - 1];
	}

	public event Action<PartyBehaviour> onAttack;

	protected override void OnUpdate()
	{
		if (!party.isUnderControl)
			return;
		// The skill needs to be ready, and then proceeds when the party is either attackable or
		// currently dashing.
		if (!isReady || (!party.dashSkill || !party.dashSkill.isDashing) && !party.isAttackable)
			return;
		float sqrRange = isMissingPower ? SqrMissingRange
							: isRampage ? SqrRampageRange
							: SqrMeleeRange;
		foreach (var oparty in party.otherParties.Where(o => o.sqrDistance <= sqrRange
			&& (o.party.teamID != party.teamID || party.autoAttack.isPanic)
			&& o.party.IsSelectable(party.teamID))) {
			DoDamage(oparty.party);
			if (oparty.party.meleeSkill && oparty.party.meleeSkill.isReady) {
				if (oparty.party.netview.enabled)
					NetworkUtility.RPC(oparty.party, oparty.party.meleeSkill.CrossCounter, party.actorID);
				else
					oparty.party.meleeSkill.CrossCounter(party.actorID);
			}
			if (!isMissingPower)
				break;
		}
	}

	private void DoDamage(PartyBehaviour target)
	{
		var zfairy = target.GetComponent<BuffZombieFairy>();
		if (zfairy) {
			zfairy.Invoke(party);
		} else {
			if (party.GetComponent<BuffTenkaMusou>()) {
				Vector3 vec = target.position - party.position;
				// A zero horizontal offset cannot be normalised, so the knockback falls back to
				// the leader's facing.
				if (vec.x == 0f && vec.z == 0f) {
					vec = party.leaderCharRoot.transform.forward;
				} else {
					vec.Normalize();
				}
				target.KnockBack(vec * 5f);
			} else if (isMissingPower)
				target.KnockBack(Vector3.zero);
			// Example: guaranteed 50 at level 2, ATK 40, damageRate 1.8 and target ATK 30 give 50
			// + 40 + (72 - 30) = 132.
			float rawdmg = damageGuaranteed + party.status.ATK + (party.status.ATK * damageRate - target.status.ATK);
			float ccmulti = 1f + party.meleeDamageBonus * 0.01f;
			bool iscrit = false;
			if (party.dashSkill && party.dashSkill.isDashing) {
				ccmulti += 0.25f;
				iscrit = true;
				if (party.GetComponent<BuffBitenNoDeshi>())
					party.Heal(party, 200, false);
			}
			int dmg = Mathf.CeilToInt(rawdmg * ccmulti);
			var kick = party.GetComponent<BuffWriggleKick>();
			if (kick) {
				dmg *= 4;
				target.AddBuff<DebuffStun>(party, 0, 5f);
				party.DismissBuff(kick);
			}
			target.Damage(party, dmg, iscrit);
			var kg = party.GetComponent<BuffRaiunKyokugyo>();
			if (kg)
				target.AddBuff<DebuffRaiunKyokugyo>(party, party.GetCharIndex(kg.casterChar), 1.5f);
			if (party.GetComponent<BuffSwordFreezer>())
				target.AddBuff<DebuffSwordFreezer>(party, 20, 9f);
			if (party.GetComponent<BuffOyajiJidai>())
				target.AddBuff<DebuffStun>(party, 0, 3f);
		}
		NetworkUtility.RPC(this, RPCMode.All, AttachMeleeEffect, target.actorID);
	}

	[RPC]
	private void CrossCounter(int actorID)
	{
		// The counter is skipped if the skill is no longer ready or the party is freezing or
		// already attacking.
		if (!isReady || party.isFreezing || party.isAttacking)
			return;
		var p = BattleManager.instance.GetBattleActorByID(actorID) as PartyBehaviour;
		if (p)
			DoDamage(p);
	}

	private void OnGameOver()
	{
		enabled = false;
	}
}
