/*
 * A trap that plays a sound when it appears and does nothing while it lives. When it dies, it
 * queues an explosion effect and damages every living party within 3 units, whatever their team,
 * with no attacker credited.
 */
using System.Collections;
using System.Linq;


public class SeptentrionBehaviour : TrapObjectBehaviour
{
    const float sqrAreaSize = 9.0f;

    public UnityEngine.GameObject	explosionFx;
    public UnityEngine.AudioClip	popSE;

    public bool isLast;

    protected override void OnInitialize()
    {
        SoundManager.PlaySE(popSE);
    }

    protected override void OnUpdate()
    {
    }

    protected override IEnumerator DieCoroutine()
    {
        batman.QueueEvent(new EffectSequence(this, true, explosionFx));

        UnityEngine.Vector3 pos = position;
        // Damage for each party is calculated with that party as both attacker and defender.
        PartyBehaviour[] targets = batman.allParties.ToArray();
        foreach (PartyBehaviour o in targets)
        {
            // sqrAreaSize is the square of the radius, so the radius is 3 units.
            if (o.isAlive && (pos - o.position).sqrMagnitude <= sqrAreaSize)
            {
                bool critical = false;
                int damage = o.CalcDamage(o, ref critical);

                o.Damage(null, damage, critical);
            }
        }

        yield break;
    }
}
