/*
 * Runs one shot of a party's turret attack. Initialize claims the exclusive state and sizes the
 * particle lifetime to the attack reach. For an effective shot it starts the sound, and for a
 * party under control it either hands the hit to a BuffElixir or BuffAttackAll or starts
 * AttackCoroutine. Start relies on attackOverride having been set by Initialize: it fires the
 * turret only when no buff took over. Until the turret's delay plus duration has passed, it turns
 * the shooter each frame with a lead on the target, then removes the component.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public sealed class BattleCharAttack : ExclusiveBattleCharState
{
    public PartyBehaviour target
    {
        get;
        private set;
    }

    private ParticleSystem turret;
    private bool isCritical;
    private float bulletSpeed;

    private BuffAttackAll attackOverride;

    private const float ExtraRange = 6f;

    public void Initialize(PartyBehaviour target, ParticleSystem turret, bool isCritical, bool effective)
    {
        party.AssignExclusiveState(this);
        this.target = target;
        this.turret = turret;
        this.isCritical = isCritical;
        // Holds seconds per unit of travel, the reciprocal of the particle start speed; a start
        // speed of 20 gives 0.05.
        bulletSpeed = 1f / turret.main.startSpeed.constant;
        var main = turret.main;
        // Lifetime covers the reach plus ExtraRange: with attackRange 14 and start speed 20, 0.05
        // × 20 gives 1 second.
        main.startLifetime = bulletSpeed * (party.status.attackRange + ExtraRange);

        if (effective)
        {
            StartCoroutine(SECoroutine());

            if (party.isUnderControl)
            {
                // A BuffElixir takes over the hit ahead of BuffAttackAll; either one replaces the
                // normal damage coroutine and also stops the turret from playing in Start. The
                // buff runs its strike itself, since it lands after this short state has ended.
                attackOverride = party.GetComponent<BuffElixir>();
                if (attackOverride)
                {
                    attackOverride.StartCoroutine(attackOverride.AttackCoroutine(isCritical));
                    return;
                }

                attackOverride = party.GetComponent<BuffAttackAll>();
                if (attackOverride)
                {
                    attackOverride.StartCoroutine(attackOverride.AttackCoroutine(isCritical));
                    return;
                }

                StartCoroutine(AttackCoroutine());
            }
        }
    }

    public override void ExitState()
    {
        if (!party.isFreezing && currentChar)
        {
            currentChar.mainAnimator.Play("wait");
        }
        turret.Stop();
        DestroyImmediate(this);
    }

    private IEnumerator Start()
    {
        Vector3 destination = target.position;
        float stopTime = BattleTime.time + turret.main.startDelay.constant + turret.main.duration;

        if (currentChar)
        {
            currentChar.mainAnimator.SetTrigger("attack");
        }

        if (attackOverride == null)
        {
            turret.Play(isCritical);
        }

        do
        {
            yield return null;

            party.Reveal();

            if (enabled && target.IsSelectable(party.teamID))
            {
                var offset = target.position - transform.position;
                float sqrDistance = offset.sqrMagnitude;
                if (sqrDistance > 0.01f)
                {
                    // Lead grows with squared distance. At 10 units sqrDistance is 100, so the
                    // coefficient is 1, or 0.2 for a critical. A target moving 5 units per second
                    // is then aimed 5 units ahead, or 1 unit for a critical.
                    var coefficient = isCritical ? sqrDistance * 0.002f : sqrDistance * 0.01f;
                    var velocity = (target.position - destination) / BattleTime.deltaTime * coefficient;
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(offset + velocity), BattleTime.deltaTime * TurnSpeed);
                }
                destination = target.position;
            }
        }
        while (BattleTime.time < stopTime);

        DestroyImmediate(this);
    }

    private IEnumerator SECoroutine()
    {
        float playTime = BattleTime.time + turret.main.startDelay.constant;
        while (BattleTime.time < playTime)
        {
            yield return null;
        }

        // A critical shot uses the clip on the turret's first child, a normal one the clip on the
        // turret itself.
        if (isCritical)
        {
            SoundManager.PlaySE(turret.transform.GetChild(0).GetComponent<AudioSource>().clip);
        }
        else
        {
            SoundManager.PlaySE(turret.GetComponent<AudioSource>().clip);
        }
    }

    private IEnumerator AttackCoroutine()
    {
        float startDelay = turret.main.startDelay.constant;
        float distance;
        // A critical hit lands a fixed 0.35 seconds after the start delay, whatever the distance.
        if (isCritical)
        {
            float effectiveTime = BattleTime.time + startDelay + 0.35f;
            while (BattleTime.time < effectiveTime)
            {
                yield return null;
            }
            distance = (target.position - transform.position).magnitude;
        }
        else
        {
            float startTime = BattleTime.time;
            distance = (target.position - transform.position).magnitude;
            // A normal hit lands when elapsed time reaches start delay plus flight time, with
            // distance re-measured each frame so a moving target shifts the moment: delay 0.2,
            // 0.05 s per unit and 10 units give 0.7 seconds.
            while (BattleTime.time - startTime < startDelay + bulletSpeed * distance)
            {
                yield return null;
                distance = (target.position - transform.position).magnitude;
            }
        }

        float range = party.status.attackRange + ExtraRange;
        // No damage is dealt if the target became unselectable or moved beyond attack range plus
        // ExtraRange.
        if (target.IsSelectable(party.teamID) && distance < range)
        {
            int rangeSplash = party.GetCurrentSkillLevel(SkillType.バラマキ);
            if (rangeSplash > 0)
            {
                float sqrAttackRange = Mathf.Pow(range, 2f);
                Vector3 forward = party.forward;
                // Splash candidates are anyone but the main target within range, enemies only
                // unless the auto attack is panicking, and lying ahead: a dot above 0.6 is within
                // about 53 degrees of forward.
                var otherParties = party.otherParties.Where(o => o.party != target
                        && (party.autoAttack.isPanic || o.party.teamID != party.teamID)
                        && o.party.IsSelectable(party.teamID)
                        && o.sqrDistance <= sqrAttackRange
                        && Vector3.Dot((o.party.position - party.position).normalized, forward) > 0.6f)
                    .Select(o => o.party);
                foreach (var other in otherParties)
                {
                    // At skill level 1, moving parties are spared unless they are charging a
                    // laser; higher levels hit moving ones too.
                    if (rangeSplash == 1 && other.isMoving && (!other.laserSkill || !other.laserSkill.isCharging)) 
                        continue;

                    bool otherCritical = false;
                    // Splash damage is a third of the main target's damage roll, rounded down by
                    // integer division: 50 gives 16.
                    int otherDamage = target.CalcDamage(party, ref otherCritical) / 3;
                    party.Attack(other, otherDamage, otherCritical);
                }
            }

            bool critical = isCritical;
            int damage = target.CalcDamage(party, ref critical);
            party.Attack(target, damage, critical);
        }
    }
}
