// Stand-in for UnityEngine.Object: names, fake null after destruction, Destroy, Instantiate and the Find* queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.go != null ? c.go.objName : objName; }
            set
            {
                if (this is Component c && c.go != null)
                    c.go.objName = value;
                else
                    objName = value;
            }
        }

        // Destroyed objects compare equal to null and test false, as in Unity.
        public static implicit operator bool(Object o) { return o is not null && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null, bn = b is null;
            if (an && bn)
                return true;
            if (bn)
                return a.destroyed;
            if (an)
                return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o is null && destroyed); }
        /// <summary>
        /// Hashes with the CLR default, where Unity hashes on the instance ID.
        /// </summary>
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj) { Engine.DontDestroyOnLoad(obj); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in Engine.FindLive(typeof(T)))
                return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Engine.FindLive(typeof(T)))
                list.Add((T)o);
            return list.ToArray();
        }
    }

    // Stand-in for UnityEngine.ScriptableObject: a data asset; CreateInstance runs Awake/OnEnable if declared.
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity's CreateInstance has no new() constraint, so types without a public parameterless
        /// constructor can be created there but not here.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var so = new T();
            Engine.Call(so, "Awake", null);
            Engine.Call(so, "OnEnable", null);
            return so;
        }
    }
}
