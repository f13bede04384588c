/*
 * Moves a party in a straight dash toward a point at a fixed speed. Only a leader's dash is
 * effective: it reveals the party and starts any BuffStarDust or BuffGensouFuubi effects. If the
 * party is under control, each enemy within 3 units is handled at most once per dash: regular
 * damage for BuffStarDust, and a knockback plus fixed damage for BuffGensouFuubi. Reaching the
 * point calls ExitState, which stops those effects and the moving animation and removes the
 * component.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public sealed class BattleCharDash : ExclusiveBattleCharState
{
    private Vector3 destination;
    private float speed;
    private bool effective;

    private GameObject fx;

    /// <summary>
    /// リーダーのダッシュだけが有効 (敵に当たる).
    /// </summary>
    public void Initialize(Vector3 destination, float speed, bool isLeader)
    {
        this.destination = destination;
        this.speed = speed;
        this.effective = isLeader;
    }

    public override void ExitState()
    {
        if (effective)
        {
            var buffStarDust = party.GetComponent<BuffStarDust>();
            if (buffStarDust)
            {
                buffStarDust.StopFx();
            }

            var buffGensouFuubi = party.GetComponent<BuffGensouFuubi>();
            if (buffGensouFuubi)
            {
                buffGensouFuubi.StopFx();
            }
        }

        if (fx)
        {
            // Detaching leaves the effect where it is, and stopping it lets particles already
            // emitted play out.
            fx.transform.SetParent(null);
            fx.GetComponentInChildren<ParticleSystem>().Stop();
        }

        if (!party.isMoving && currentChar)
        {
            currentChar.mainAnimator.SetBool("moving", false);
        }

        DestroyImmediate(this);
    }

    private IEnumerator Start()
    {
        BuffStarDust buffStarDust = null;
        BuffGensouFuubi buffGensouFuubi = null;
        // Stays null unless the dash is effective and under control, the same condition that
        // guards every use below.
        List<PartyBehaviour> hitted = null;

        if (currentChar)
        {
            currentChar.mainAnimator.SetBool("moving", true);
        }

        if (effective)
        {
            party.Reveal();

            buffStarDust = party.GetComponent<BuffStarDust>();
            if (buffStarDust)
            {
                buffStarDust.StartFx();
            }

            buffGensouFuubi = party.GetComponent<BuffGensouFuubi>();
            if (buffGensouFuubi)
            {
                buffGensouFuubi.StartFx();
            }

            if (party.isUnderControl)
            {
                hitted = new List<PartyBehaviour>(3);
            }
        }

        while (true)
        {
            if (!enabled)
            {
                // 突進中の撃破以外の場合はExitState()が呼ばれて無効化されているので移動を停止する
                yield break;
            }

            if (effective && party.isUnderControl)
            {
                // A sqrDistance of 9 is a 3 unit radius; the hitted list keeps each enemy from
                // being handled again on later frames.
                var otherParties = party.otherParties
                    .Where(o => o.party.isAlive
                         && o.party.teamID != party.teamID
                         && o.sqrDistance <= 9f
                         && !hitted.Contains(o.party))
                    .Select(o => o.party);
                foreach (var other in otherParties)
                {
                    hitted.Add(other);
                    if (buffStarDust)
                    {
                        bool critical = false;
                        int damage = other.CalcDamage(party, ref critical);
                        party.Attack(other, damage, critical);
                    }
                    if (buffGensouFuubi)
                    {
                        // Pushes the enemy 7 units directly away from the dasher, then deals 25 to
                        // 30 damage, since integer Random.Range excludes its upper bound 11.
                        other.KnockBack((other.position - party.position).normalized * 7f);
                        other.Damage(party, 20 + Random.Range(5, 11), false);
                    }
                }
            }

            Vector3 source = transform.position;
            Vector3 offset = destination - source;
            float distance = offset.magnitude;
            // Zero distance means already arrived, and also keeps the division below from dividing
            // by zero.
            if (distance == 0f)
            {
                break;
            }

            // This is the fraction of the remaining way covered this frame: speed 20, 10 units
            // left and a 0.02 second frame give 0.04, moving 0.4 units. A ratio of 1 or more snaps
            // onto the destination.
            float ratio = Mathf.Clamp01(speed / distance * BattleTime.deltaTime);
            if (ratio >= 1f)
            {
                transform.position = destination;
                break;
            }

            transform.position = Vector3.Lerp(source, destination, ratio);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(offset), BattleTime.deltaTime * TurnSpeed);
            yield return null;

            if (party.isDead)
            {
                // 撃破された場合はExitState()が呼ばれているので処理を終了する
                yield break;
            }
        }

        ExitState();
    }
}
