// Stand-in for Unity Standard Assets' camera image effects (Vortex, Fisheye,
// VignetteAndChromaticAberration): they keep their settings and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Vortex : MonoBehaviour
    {
        public float angle = 50f;
    }

    public class Fisheye : MonoBehaviour
    {
        public float strengthX = 0.05f;
        public float strengthY = 0.05f;
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity = 0.036f;
    }
}
