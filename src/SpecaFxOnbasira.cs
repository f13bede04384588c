/*
 * Moves the object along its own forward axis each frame, scaled by BattleTime, and destroys it
 * after 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

public class SpecaFxOnbasira : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.2f);
        Destroy(gameObject);
    }

    void Update()
    {
        transform.Translate(Vector3.forward * (BattleTime.deltaTime * 60), Space.Self);
    }
}
