/*
 * A summoned creature walks after its summoner or its current target, and fires a turret shot at
 * that target once it is in attack range and the summoner's fire interval has passed. Only the
 * controlling instance picks targets and starts attacks. It does so through RPCs sent to all
 * peers, so each copy aims and animates the same way, while damage is applied once, by the
 * controller's DamageCoroutine after the projectile's travel time. While AttackCoroutine runs,
 * isAttacking stops OnUpdate from moving or deciding anything. CounterDamageSequence is a separate
 * event that hides two parties and plays a counter effect followed by a damage effect under an
 * event camera.
 */
using System.Collections;
using System.Linq;

using Random = UnityEngine.Random;


public class ParseeShadowBehaviour : CreatureBehaviour
{
    public UnityEngine.Animator			mainAnimator;
    public UnityEngine.ParticleSystem	turret;
    public UnityEngine.GameObject		counterFx;
    public UnityEngine.AudioClip		shotSE;

    /// <summary>
    /// A squared distance, so the creature stops within a radius of 5 units of its summoner.
    /// </summary>
    const float SqrMoveRange = 25.0f;
    const float SearchInterval = 2.0f;

    private BattleActor target;
    private UnityEngine.GameObject damageFxPrefab;

    /// <summary>
    /// This starts at zero and is advanced by SearchInterval instead of being reset from the clock,
    /// so while it lags behind BattleTime.time a search runs on each frame until it catches up.
    /// </summary>
    private float nextSearchTime;
    private float lastAttackTime;
    private bool isAttacking;

    public override UnityEngine.Vector3 forward
    {
        get { return transform.forward; }
    }

    protected override void OnInitialize()
    {
        // The creature gets half of the summoner's max HP and copies its other stats.
        status = new BattleActor.Status(summoner.status.MaxHP / 2,
                                        summoner.status.ATK,
                                        summoner.status.INT,
                                        summoner.status.RNG,
                                        summoner.status.SPD);

        turret.startColor = teamColor;
        // This is backdated by one fire interval so the attack check, which needs lastAttackTime +
        // fireInterval < time, passes as soon as battle time advances.
        lastAttackTime = BattleTime.time - summoner.status.fireInterval;
        damageFxPrefab = summonerChar.specaFx[1];
        // On death, any DebuffYuureisen on this object is dismissed along with the creature.
        onDead += (a) =>
                  {
                      var debuff = GetComponent<DebuffYuureisen>();
                      if (debuff)
                      {
                          debuff.Dismiss();
                      }
                  };
    }

    protected override void OnUpdate()
    {
        // No movement, targeting or new attack happens while paused or while an attack animation
        // is aiming.
        if (BattleTime.isPaused || isAttacking)
        {
            return;
        }

        // Movement happens only while the summoner lives; if it does not, the creature stays put
        // but can still attack below.
        if (summoner.isAlive)
        {
            // The creature heads for the target if it has one, and otherwise for the summoner.
            UnityEngine.Vector3 targetPosition = target ? target.position : summoner.position;
            UnityEngine.Vector3 myPosition = transform.position;
            UnityEngine.Vector3 toTarget = targetPosition - myPosition;
            float sqrDistance = toTarget.sqrMagnitude;

            // With a target, stops 1 unit inside attack range, e.g. range 10 stops within 9.
            // Without one, SqrMoveRange is compared against a squared distance, so it stops within
            // about 5 units of the summoner.
            if (sqrDistance < (target ? UnityEngine.Mathf.Pow(summoner.status.attackRange - 1.0f, 2.0f) : SqrMoveRange))
            {
                mainAnimator.SetBool("moving", false);
            }
            else if (!dontMove)
            {
                mainAnimator.SetBool("moving", true);

				var debuffYuureisen = GetComponent<DebuffYuureisen>();
				if( debuffYuureisen )
				{
					// ClampInRange can move targetPosition, so the direction and distance are
					// recomputed from the clamped point.
					debuffYuureisen.ClampInRange( ref targetPosition );

					toTarget = targetPosition - myPosition;
					sqrDistance = toTarget.sqrMagnitude;
				}
				
                float distance = UnityEngine.Mathf.Sqrt(sqrDistance);
                // The step is the smaller of a fraction that would stop 0.5 units short of the
                // point and a speed-limited step. For example, with distance 10, moveSpeed 4 and
                // deltaTime 0.02, the values are 0.95 and 0.008, so it moves 0.08 units. Below 0.5
                // units the first term is negative, and Vector3.Lerp clamps it to no movement.
                float moveFraction = UnityEngine.Mathf.Min(1.0f - 0.5f / distance, (summoner.status.moveSpeed / distance) * BattleTime.deltaTime);
                transform.position = UnityEngine.Vector3.Lerp(myPosition, targetPosition, moveFraction);
                // The creature turns toward the travel direction by at most TurnSpeed degrees per
                // second.
                transform.rotation = UnityEngine.Quaternion.RotateTowards(transform.rotation,
                                                                          UnityEngine.Quaternion.LookRotation(toTarget),
                                                                          BattleTime.deltaTime * TurnSpeed);
            }
        }

        // Peers that do not control this creature only move it; attacks and target changes come to
        // them by RPC.
        if (!isUnderControl)
        {
            return;
        }

        // The attack needs a target, an elapsed fire interval and a squared distance within the
        // squared attack range.
        if (target && lastAttackTime + summoner.status.fireInterval < BattleTime.time
            && (target.position - position).sqrMagnitude <= UnityEngine.Mathf.Pow(summoner.status.attackRange, 2.0f))
        {
            lastAttackTime = BattleTime.time;
            // RPCMode.All includes this instance, so BeginAttack also runs here and sets
            // isAttacking.
            JALDADOR.NetworkUtility.RPC<int>(this, UnityEngine.RPCMode.All, BeginAttack, target.actorID);
            // Damage is scheduled only on the controller, so it is applied once, not once per
            // peer.
            StartCoroutine(DamageCoroutine(target as PartyBehaviour));
        }
        else if (BattleTime.time >= nextSearchTime)
        {
            nextSearchTime += SearchInterval;

            // The search radius is attack range plus 5, squared: range 10 gives 15, so 225.
            float sqrSearchRange = UnityEngine.Mathf.Pow(summoner.status.attackRange + 5.0f, 2.0f);

            BattleActor old = target;
            // The first entry in summoner.otherParties that is on another team, selectable and
            // closer than the search radius is chosen, using the sqrDistance stored with each
            // entry.
            var t = from o in summoner.otherParties
                    where o.party.teamID != teamID && o.party.IsSelectable(teamID) && o.sqrDistance < sqrSearchRange
                    select o.party;
            BattleActor tgt = t.FirstOrDefault();
            // An RPC is sent only when the chosen target changes; -1 is sent for no target.
            if (tgt != old)
            {
                if (tgt == null)
                {
                    JALDADOR.NetworkUtility.RPC<int>(this, UnityEngine.RPCMode.All, SetTarget, -1);
                }
                else
                {
                    JALDADOR.NetworkUtility.RPC<int>(this, UnityEngine.RPCMode.All, SetTarget, tgt.actorID);
                }
            }
        }
    }

    [UnityEngine.RPC]
    private void SetTarget(int actorID)
    {
        target = batman.GetBattleActorByID(actorID);
    }

    [UnityEngine.RPC]
    private void BeginAttack(int actorID)
    {
        // The actor ID from the controller is applied first, so every peer aims at the actor that
        // was actually fired at.
        SetTarget(actorID);

        StartCoroutine(AttackCoroutine());
        StartCoroutine(SoundCoroutine());
    }

    private IEnumerator AttackCoroutine()
    {
        // Aiming lasts for the turret's start delay plus its duration, and then isAttacking is
        // cleared.
        isAttacking = true;
        mainAnimator.SetTrigger("attack");

        turret.Play();

        // The target's position from the last frame is kept to estimate its velocity for leading
        // the aim.
        UnityEngine.Vector3 previousPosition = target.position;
        float finishTime = BattleTime.time + turret.startDelay + turret.duration;
        while (BattleTime.time < finishTime)
        {
            if (!enabled)
            {
                yield break;
            }

            // Tracking pauses while the target is missing or not selectable, and the rotation
            // stays as it is.
            if (target != null && target.IsSelectable(teamID))
            {
                UnityEngine.Vector3 toDest = target.position - transform.position;
                float sqrToDestination = toDest.sqrMagnitude;
                // Aiming is skipped within 0.1 units, where LookRotation would get a near-zero
                // vector.
                if (sqrToDestination > 0.01f)
                {
                    const float ProjectionRate = 0.01f;
                    // The lead time grows with the squared distance: at 10 units it is 100 × 0.01
                    // = 1 second ahead, and at 5 units it is 0.25 seconds.
                    float projection = sqrToDestination * ProjectionRate;

                    UnityEngine.Vector3 velocity = (target.position - previousPosition) / BattleTime.deltaTime * projection;
                    // While aiming, the creature turns three times faster than when it walks.
                    transform.rotation = UnityEngine.Quaternion.RotateTowards(transform.rotation,
                                                                              UnityEngine.Quaternion.LookRotation(toDest + velocity),
                                                                              BattleTime.deltaTime * TurnSpeed * 3);
                }

                previousPosition = target.position;
            }

            yield return null;
        }

        // Clearing this lets OnUpdate move and decide again.
        isAttacking = false;
    }

    private IEnumerator SoundCoroutine()
    {
        // The shot sound waits for the turret's start delay so it plays when particles leave.
        yield return new UnityEngine.WaitForSeconds(turret.startDelay);

        SoundManager.PlaySE(shotSE);
    }

    private IEnumerator DamageCoroutine(PartyBehaviour enemy)
    {
        float start = BattleTime.time;
        // Damage lands after startDelay + distance / startSpeed. For example, a delay of 0.5, a
        // distance of 12 and a speed of 24 give 1 second.
        float invSpeed = 1.0f / turret.startSpeed;
        float distance = (enemy.position - transform.position).magnitude;
        while (BattleTime.time - start < turret.startDelay + (distance * invSpeed))
        {
            yield return null;

            // The travel distance follows the enemy only while it is selectable; otherwise the
            // last measured distance is kept.
            if (enemy.IsSelectable(teamID))
            {
                distance = (enemy.position - transform.position).magnitude;
            }
        }

        // An enemy that died during the projectile's flight takes nothing.
        if (!enemy.isAlive)
        {
            yield break;
        }

        // A BuffZombieFairy on the enemy takes the hit in place of normal damage.
        var debuff = enemy.GetComponent<BuffZombieFairy>();
        if (debuff)
        {
            debuff.Invoke(this);
        }
        else
        {
            bool critical = false;
            // The damage is calculated from the summoner's stats, but Damage names this creature
            // as the source.
            int damage = enemy.CalcDamage(summoner, ref critical);
            enemy.Damage(this, damage, critical);
        }
    }

    private class CounterDamageSequence : BattleManager.IEventSequence
    {
        private UnityEngine.GameObject counterFx;
        private UnityEngine.GameObject damageFx;
        private PartyBehaviour summoner;
        private PartyBehaviour target;

        public CounterDamageSequence(UnityEngine.GameObject counterFx, UnityEngine.GameObject damageFx, PartyBehaviour summoner, PartyBehaviour target)
        {
            this.counterFx = counterFx;
            this.damageFx = damageFx;
            this.summoner = summoner;
            this.target = target;
        }

        public bool isDone
        {
            get; private set;
        }

        public IEnumerator Action()
        {
            // If either party is missing or dead, all the presentation is skipped, but isDone is
            // still set so the event queue can move on.
            if (summoner != null
                && summoner.isAlive
                && target != null
                && target.isAlive)
            {
                summoner.gameObject.SetActive(false);
                target.gameObject.SetActive(false);

                // Team 0 uses event camera 5, and any other team uses camera 6.
                BattleCamera camera = summoner.teamID == 0 ? BattleCamera.eventCams[5]
                                                           : BattleCamera.eventCams[6];

                camera.gameObject.SetActive(true);

                UnityEngine.ParticleSystem[] fxs = new UnityEngine.ParticleSystem[]
                                                   {
                                                       counterFx.GetComponent<UnityEngine.ParticleSystem>(),
                                                       damageFx.GetComponent<UnityEngine.ParticleSystem>(),
                                                   };

                UnityEngine.ParticleSystem fx = fxs[0];
                fx.gameObject.SetActive(true);

                // Child objects of the effect tagged MainCamera are switched on with it.
                for (int index = 0; index < fx.transform.childCount; ++index)
                {
                    UnityEngine.Transform tr = fx.transform.GetChild(index);
                    if (tr.CompareTag("MainCamera"))
                    {
                        tr.gameObject.SetActive(true);
                    }
                }

                fx.Play();

                float timer = 0.0f;

                // This waits up to 0.5 seconds of unscaled frame time for the effect to report
                // alive, so a late start does not end the sequence at once.
                while (!fx.IsAlive())
                {
                    yield return null;

                    timer += UnityEngine.Time.deltaTime;
                    if (timer > 0.5f)
                    {
                        break;
                    }
                }

                timer = 0.0f;

                while (fx.IsAlive())
                {
                    yield return null;

                    if (fx == fxs[0])
                    {
                        timer += UnityEngine.Time.deltaTime;
                        // This works out to 1 second: after 1 second of the counter effect, the
                        // damage effect takes over. From then on the loop waits only for the
                        // damage effect to finish.
                        if (timer >= (1.0f / 30.0f * 30.0f))
                        {
                            fx = fxs[1];

                            for (int index = 0; index < fx.transform.childCount; ++index)
                            {
                                UnityEngine.Transform tr = fx.transform.GetChild(index);
                                if (tr.CompareTag("MainCamera"))
                                {
                                    tr.gameObject.SetActive(true);
                                }
                            }

                            fx.gameObject.SetActive(true);
                            fx.Play();
                        }
                    }
                }

                // Both parties are shown again and the event camera is turned off after the damage
                // effect ends.
                summoner.gameObject.SetActive(true);
                target.gameObject.SetActive(true);

                camera.gameObject.SetActive(false);
            }

            isDone = true;
        }
    }
}
