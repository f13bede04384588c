/*
 * Animates two image effects over time: the vortex angle swings between -10 and 10 degrees,
 * fisheye X between -0.1 and 0.1, and fisheye Y between 0 and 0.2, each at its own rate.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class MindSpaceEffect : MonoBehaviour
{
    public Vortex vortex;
    public Fisheye fisheye;

    float elapsed;

    void Update()
    {
        elapsed += Time.deltaTime;

        vortex.angle = Mathf.Sin(elapsed * 0.3f) * 10;
        fisheye.strengthX = Mathf.Sin(elapsed * 1.1f) * 0.1f;
        fisheye.strengthY = 0.1f + Mathf.Cos(elapsed) * 0.1f;
    }
}
