/*
 * Polls once per frame from a Start coroutine and destroys its own GameObject once none of the
 * ParticleSystems on it or its children is alive.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class AutoDestroyParticle : MonoBehaviour
{
    IEnumerator Start()
    {
        var particles = GetComponents<ParticleSystem>().Concat(GetComponentsInChildren<ParticleSystem>());
        for(;;){
            bool anyAlive = false;
            foreach (var p in particles) {
                if (p.IsAlive()) {
                    anyAlive = true;
                    break;
                }
            }
            // If any system is still alive, wait a frame and check again; with no ParticleSystems
            // at all, nothing counts as alive, so the object is destroyed on the first pass.
            if (anyAlive) {
                yield return null;
                continue;
            }
            Destroy(gameObject);
            yield break;
        }
    }
}
