/*
 * A trap that, on the controlling instance only, damages every living enemy party within range
 * once per second, for 70 to 99 each time. When it dies, it stops its particles and destroys
 * itself once they have faded.
 */
using System.Collections;
using System.Linq;

public class SubterraneanSunBehaviour : TrapObjectBehaviour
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
            // Adding exactly one second keeps a steady cadence instead of drifting with frame
            // timing.
            ++nextUpdateTime;

            // The enemy team is taken as 1 - teamID, which assumes two teams numbered 0 and 1.
            PartyBehaviour[] targets = batman.AllParties(1 - summoner.teamID)
                                             .Where(p => p.isAlive && ((p.position - transform.position).sqrMagnitude < sqrRange))
                                             .ToArray();
            foreach (PartyBehaviour p in targets)
            {
				// The integer Random.Range excludes its maximum, so damage is 70 to 99.
				p.Damage(summoner, UnityEngine.Random.Range(70, 100), false);
			}
        }
    }

    protected override IEnumerator DieCoroutine()
    {
        alert.Stop();
        particle.Stop();

        // The object is destroyed only after both particle systems have finished, so effects are
        // not cut off.
        while (alert.IsAlive() || particle.IsAlive())
        {
            yield return null;
        }

        UnityEngine.Object.Destroy(gameObject);
    }
}
