/*
 * A trap that, on the controlling instance only, waits a random 1 to 4 seconds and then deals 100
 * to 200 damage to one randomly chosen living enemy party within range. When it dies, it stops its
 * particles and destroys itself once they have faded.
 */
using System.Collections;
using System.Linq;

using Random = UnityEngine.Random;


public class VolcanoFireBehaviour : TrapObjectBehaviour
{
    public UnityEngine.ParticleSystem particle;
    public UnityEngine.ParticleSystem alert;

    public float range;

    private float nextUpdateTime;
    private float sqrRange;

    protected override void OnInitialize()
    {
        UnityEngine.Color color = summoner.teamColor;
        color.a = 0.4f;

        UnityEngine.ParticleSystem.MainModule main = alert.main;
        main.startColor = color;
        // The alert's size is the diameter widened by 1.4: a range of 5 gives 14.
        main.startSize = range * 2.0f * 1.4f;

        nextUpdateTime = BattleTime.time + 1.0f;
        sqrRange = range * range;
    }

    protected override void OnUpdate()
    {
        if (!isUnderControl)
        {
            return;
        }

        if (BattleTime.time >= nextUpdateTime)
        {
            // The next strike is timed from the current time; the integer Random.Range(1, 5) gives
            // 1 to 4 seconds.
            nextUpdateTime = BattleTime.time + UnityEngine.Random.Range(1, 5);

            // 対象エリア内から 1 人だけ攻撃
            PartyBehaviour[] targets = batman.AllParties(1 - summoner.teamID)
                                             .Where(p => p.isAlive && ((p.position - transform.position).sqrMagnitude < sqrRange))
                                             .ToArray();
            if (targets.Length > 0)
            {
                // The integer ranges exclude their maximum, so the index is always valid and
                // damage is 100 to 200.
                targets[Random.Range(0, targets.Length)].Damage(summoner, Random.Range(100, 201), false);
            }
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        alert.Stop();
        particle.Stop();

        // The object is destroyed only after both particle systems have finished.
        while (alert.IsAlive() || particle.IsAlive())
        {
            yield return null;
        }

        UnityEngine.Object.Destroy(gameObject);
    }
}
