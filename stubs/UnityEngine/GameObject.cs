// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal int sceneHandle;
        readonly Transform tr;

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is stored here, and CompareTag just compares it, while Unity reports an error
        /// when a tag not defined in the project is set or compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            objName = name;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
            Engine.Register(this);
        }

        public bool activeSelf { get { return activeFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = tr; t != null; t = t.parentTr)
                    if (!t.go.activeFlag)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed)
                return;
            bool before = activeInHierarchy;
            activeFlag = value;
            if (before != activeInHierarchy)
                Engine.UpdateTree(this);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.type.IsAbstract && GetComponent(req.type) == null)
                    AddComponent(req.type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.UpdateState(c);
            return c;
        }

        /// <summary>
        /// This overload is internal here, while Unity's GetComponent(Type) is public.
        /// </summary>
        internal Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    list.Add(c);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(this, list, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(this, list, true, false);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, list, true, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentTr)
            {
                if (!t.go.activeInHierarchy)
                    continue;
                foreach (var c in t.go.components)
                    if (c is T found && !c.destroyed)
                        return found;
            }
            return default;
        }

        static void Collect<T>(GameObject g, List<T> list, bool deep, bool includeInactive)
        {
            if (deep && !includeInactive && !g.activeInHierarchy)
                return;
            foreach (var c in g.components)
                if (c is T found && !c.destroyed)
                    list.Add(found);
            if (deep)
                foreach (var child in g.tr.children)
                    Collect(child.go, list, true, includeInactive);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            if (!Broadcast(this, methodName) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        static bool Broadcast(GameObject g, string methodName)
        {
            bool any = g.Send(methodName, null);
            foreach (var child in g.tr.children.ToArray())
                any |= Broadcast(child.go, methodName);
            return any;
        }

        // Messages reach every script on an active object, enabled or not.
        bool Send(string methodName, object value)
        {
            if (destroyed || !activeInHierarchy)
                return false;
            bool any = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed)
                    any |= Engine.Call(c, methodName, value);
            return any;
        }
    }
}
