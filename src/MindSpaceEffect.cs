using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class MindSpaceEffect : MonoBehaviour
{
    public Vortex vortex;
    public Fisheye fisheye;

    float deltaTime;

    void Update()
    {
        deltaTime += Time.deltaTime;

        // Vortex swings between -10 and 10 degrees, while fisheye Y ranges from 0 to 0.2.
        vortex.angle = Mathf.Sin(deltaTime * 0.3f) * 10;
        fisheye.strengthX = Mathf.Sin(deltaTime * 1.1f) * 0.1f;
        fisheye.strengthY = 0.1f + Mathf.Cos(deltaTime) * 0.1f;
    }
}
