// Stand-in for UnityEngine's colliders: a box in local space, used only to pick the object under the mouse.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Ray against the box in the collider's local space; distance measured in the world.
        internal bool Hit(Ray ray, out float distance)
        {
            distance = 0f;
            var t = transform;
            var o = t.InverseTransformPoint(ray.origin) - center;
            var d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float near = float.MinValue, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float h = (i == 0 ? size.x : i == 1 ? size.y : size.z) * 0.5f;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -h || oi > h)
                        return false;
                    continue;
                }
                float a = (-h - oi) / di, b = (h - oi) / di;
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            if (near > far || far < 0f)
                return false;
            var local = o + d * Math.Max(near, 0f) + center;
            distance = (t.TransformPoint(local) - ray.origin).magnitude;
            return true;
        }
    }

    /// <summary>
    /// CapsuleCollider and MeshCollider inherit the base box test on center and size, so the stub
    /// picks them as boxes. In Unity a capsule uses its radius and height, and a mesh collider uses
    /// its mesh.
    /// </summary>
    public class CapsuleCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public Vector2 size = new Vector2(1f, 1f);
    }
}
