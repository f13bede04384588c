// Stand-in for UnityEngine.Camera: projection math between the world, the viewport and the 1280x720 screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Camera()
        {
            all.Add(this);
        }

        // The enabled camera tagged MainCamera, else the first enabled one.
        public static Camera main
        {
            // When no enabled camera is tagged MainCamera, this stub falls back to the first
            // enabled camera. Unity returns null in that case.
            get
            {
                all.RemoveAll(c => c.destroyed);
                Camera first = null;
                foreach (var c in all)
                    if (c.live)
                    {
                        if (c.go.CompareTag("MainCamera"))
                            return c;
                        first ??= c;
                    }
                return first;
            }
        }

        float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }
        float tanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic)
                return new Vector3(l.x / (orthographicSize * aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
            float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            return new Vector3(l.x / (z * tanHalf * aspect) * 0.5f + 0.5f, l.y / (z * tanHalf) * 0.5f + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            float vx = ((s.x / Screen.width) - rect.x) / rect.width * 2f - 1f;
            float vy = ((s.y / Screen.height) - rect.y) / rect.height * 2f - 1f;
            var rot = transform.rotation;
            if (orthographic)
            {
                var origin = transform.position + rot * new Vector3(vx * orthographicSize * aspect, vy * orthographicSize, 0f);
                return new Ray(origin, rot * Vector3.forward);
            }
            return new Ray(transform.position, rot * new Vector3(vx * tanHalf * aspect, vy * tanHalf, 1f));
        }
    }
}
