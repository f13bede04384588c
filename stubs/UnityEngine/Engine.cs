// The player's part that Unity's API has no name for: stepping frames, feeding input, registering scenes and assets.
// Also holds the object lifecycle, message dispatch, coroutines, destruction and cloning behind the Unity types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static Action<string> log = Console.WriteLine;
        public static bool quitRequested;
        public static event Action<string> urlOpened;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly HashSet<GameObject> dying = new HashSet<GameObject>();
        static bool objectsDirty;
        // For other stand-ins that must do work on the main thread each frame (after scene loading, before Start).
        internal static Action frameStarted;
        // Above zero while a scene builder or a clone is being put together: Awake/OnEnable wait until it is whole.
        internal static int suspend;

        public static void RegisterScene(string name, Action build)
        {
            SceneManager.registered.RemoveAll(r => r.name == name);
            SceneManager.registered.Add((name, build));
        }

        public static void RegisterResource(string path, Object asset) { Resources.assets[path] = asset; }

        public static IEnumerable<GameObject> AllObjects() { return objects.FindAll(g => !g.destroyed); }

        public static void PressButton(string name) { Input.pressed.Add(name); }
        public static void PressKey(KeyCode key) { Input.pressed.Add(Input.Key(key)); }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void SetMousePosition(Vector3 screenPos) { Input.mousePosition = screenPos; }

        // The labels and buttons of the GUI windows drawn in the last frame, one line a window.
        public static IEnumerable<string> GuiWindows() { return GUILayout.windows.ToArray(); }

        // Presses the button of that text in a window of the last frame (seen by the next frame's OnGUI); false if there is none.
        public static bool PressGuiButton(string text)
        {
            if (!GUILayout.windows.Exists(w => w.Contains(" [button \"" + text + "\"]")))
                return false;
            GUILayout.pressed = text;
            return true;
        }

        public static void SetButton(string name, bool held)
        {
            if (held)
                Input.held.Add(name);
            else
                Input.held.Remove(name);
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Round(seconds * 60f);
            for (int i = 0; i < n; i++)
                Step();
        }

        /// <summary>
        /// The stub never sends FixedUpdate, so fixed-step script code does not run. A Unity frame
        /// sends FixedUpdate zero or more times before Update.
        /// </summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            SceneManager.ProcessPending();
            frameStarted?.Invoke();
            var scripts = LiveScripts();
            foreach (var mb in scripts)
                if (!mb.started && mb.live)
                {
                    mb.started = true;
                    Call(mb, "Start", null);
                }
            foreach (var mb in scripts)
                if (mb.started && mb.live)
                    Call(mb, "Update", null);
            RunCoroutines();
            foreach (var mb in LiveScripts())
                if (mb.started && mb.live)
                    Call(mb, "LateUpdate", null);
            foreach (var cam in Camera.all.ToArray())
                if (cam.live)
                    foreach (var c in cam.go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.live)
                            Call(mb, "OnPostRender", null);
            MouseOver();
            GUILayout.windows.Clear();
            // The stub sends OnGUI once a frame and passes the pressed button only to that pass.
            // Unity calls OnGUI at least twice a frame, once for layout and once for repaint.
            foreach (var mb in LiveScripts())
                if (mb.live)
                    Call(mb, "OnGUI", null);
            GUILayout.pressed = null;
            FlushDestroyed();
        }

        // Destroys everything (DontDestroyOnLoad objects too) and rewinds time and input; registrations stay.
        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parentTr == null)
                    DestroyObject(g);
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            dying.Clear();
            Camera.all.Clear();
            suspend = 0;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            GUILayout.windows.Clear();
            GUILayout.pressed = null;
            quitRequested = false;
        }

        internal static void OpenURL(string url)
        {
            if (urlOpened != null)
                urlOpened(url);
            else
                log?.Invoke("OpenURL: " + url);
        }

        static List<MonoBehaviour> LiveScripts()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in objects)
                if (!g.destroyed)
                    foreach (var c in g.components)
                        if (c is MonoBehaviour mb && mb.live)
                            list.Add(mb);
            return list;
        }

        // ---- objects and lifecycle ----

        internal static void Register(GameObject g)
        {
            g.sceneHandle = SceneManager.CurrentHandle;
            objects.Add(g);
        }

        // An object belongs to the scene of its root.
        internal static int SceneOf(GameObject g)
        {
            var t = g.transform;
            while (t.parentTr != null)
                t = t.parentTr;
            return t.go.sceneHandle;
        }

        // Brings one component in line with its object's activity: Awake once, then OnEnable/OnDisable.
        internal static void UpdateState(Component c)
        {
            if (suspend > 0 || c.destroyed || dying.Contains(c.go))
                return;
            bool active = c.go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake", null);
                if (c.destroyed)
                    return;
                active = c.go.activeInHierarchy;
            }
            bool live = active && (!(c is Behaviour b) || b.enabledSelf);
            if (live && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable", null);
            }
            else if (!live && c.live)
            {
                c.live = false;
                Call(c, "OnDisable", null);
            }
            if (!active && c is MonoBehaviour mb)
                StopCoroutines(mb, null);
        }

        internal static void UpdateTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                UpdateState(c);
            foreach (var child in g.transform.children.ToArray())
                UpdateTree(child.go);
        }

        internal static void UpdateAll()
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parentTr == null)
                    UpdateTree(g);
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(g))
                    yield return g;
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        internal static void DontDestroyOnLoad(Object obj)
        {
            var g = obj as GameObject ?? (obj as Component)?.go;
            if (g == null)
                return;
            if (g.transform.parentTr != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            g.sceneHandle = SceneManager.DontDestroyHandle;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            doomed.Add(obj);
        }

        static void FlushDestroyed()
        {
            for (int i = 0; i < doomed.Count; i++)
                DestroyNow(doomed[i]);
            doomed.Clear();
            if (objectsDirty)
            {
                objects.RemoveAll(g => g.destroyed);
                coroutines.RemoveAll(c => c.done);
                objectsDirty = false;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
                return;
            if (obj is GameObject g)
                DestroyObject(g);
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
                DestroyComponent(c);
            else
                obj.destroyed = true;
        }

        static void Gather(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var child in g.transform.children)
                Gather(child.go, list);
        }

        // OnDisable for what was enabled, then OnDestroy for what had woken, then the objects are gone.
        static void DestroyObject(GameObject g)
        {
            if (dying.Contains(g))
                return;
            var tree = new List<GameObject>();
            Gather(g, tree);
            foreach (var o in tree)
                dying.Add(o);
            foreach (var o in tree)
                foreach (var c in o.components.ToArray())
                    if (c.live)
                    {
                        c.live = false;
                        Call(c, "OnDisable", null);
                    }
            foreach (var o in tree)
                foreach (var c in o.components.ToArray())
                    if (c.awoken && !c.destroyed)
                        Call(c, "OnDestroy", null);
            foreach (var o in tree)
            {
                foreach (var c in o.components)
                {
                    if (c is MonoBehaviour mb)
                        StopCoroutines(mb, null);
                    c.destroyed = true;
                }
                o.destroyed = true;
                dying.Remove(o);
            }
            g.transform.parentTr?.children.Remove(g.transform);
            g.transform.parentTr = null;
            objectsDirty = true;
        }

        static void DestroyComponent(Component c)
        {
            if (dying.Contains(c.go))
                return;
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable", null);
            }
            if (c.awoken && !c.destroyed)
                Call(c, "OnDestroy", null);
            if (c is MonoBehaviour mb)
                StopCoroutines(mb, null);
            c.destroyed = true;
            c.go.components.Remove(c);
        }

        internal static void DestroyRoots(Predicate<int> sceneMatches)
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parentTr == null && sceneMatches(g.sceneHandle))
                    DestroyObject(g);
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), (MethodInfo method, int argc)> messages = new Dictionary<(Type, string), (MethodInfo, int)>();

        // The most-derived method of that name with at most one parameter; invoking it dispatches virtually, so once per component.
        static (MethodInfo method, int argc) FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var cached))
                return cached;
            MethodInfo found = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        if (m.GetParameters().Length == 0)
                            break;
                    }
            cached = (found, found == null ? 0 : found.GetParameters().Length);
            messages[(type, name)] = cached;
            return cached;
        }

        // Calls a message by name on a script; an IEnumerator result runs as a coroutine. False if there is no such method.
        internal static bool Call(Object target, string name, object arg)
        {
            if (!(target is MonoBehaviour) && !(target is ScriptableObject))
                return false;
            var (m, argc) = FindMessage(target.GetType(), name);
            if (m == null)
                return false;
            try
            {
                var result = m.Invoke(target, argc == 1 ? new[] { arg } : null);
                // The stub starts any message that returns an IEnumerator as a coroutine, whatever
                // the message name. Unity refuses this for messages such as Awake, Update and
                // LateUpdate and logs an error, so a script that works here can fail in Unity.
                if (result is IEnumerator e && target is MonoBehaviour mb)
                    StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
            catch (ArgumentException ex)
            {
                Debug.LogException(ex);
            }
            return true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, root = routine };
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner && (routine == null || co.root == routine))
                    co.done = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                    co.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        // A finished coroutine wakes the ones waiting on it in the same frame.
        static void Finish(Coroutine co)
        {
            co.done = true;
            foreach (var other in coroutines.ToArray())
                if (!other.done && other.wait == co)
                {
                    other.wait = null;
                    Advance(other);
                }
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.yieldFrame)
                return false;
            switch (co.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= co.waitUntil;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                case WWW www:
                    return www.isDone;
                default:
                    return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
                if (!co.done && Ready(co))
                    Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- mouse picking ----

        static void MouseOver()
        {
            var cam = Camera.main;
            if (cam == null)
                return;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            Collider best = null;
            float bestDistance = float.MaxValue;
            foreach (var g in objects)
            {
                if (g.destroyed || g.layer == 2 || !g.activeInHierarchy)
                    continue;
                foreach (var c in g.components)
                    if (c is Collider col && col.enabled && !col.destroyed && col.Hit(ray, out float d) && d < bestDistance)
                    {
                        best = col;
                        bestDistance = d;
                    }
            }
            if (best == null)
                return;
            // Only OnMouseOver is sent to the object under the mouse. Unity also sends
            // OnMouseEnter, OnMouseExit, OnMouseDown and the other mouse messages, and none of
            // those arrive here.
            foreach (var c in best.go.components.ToArray())
                if (c is MonoBehaviour mb && mb.live)
                    Call(mb, "OnMouseOver", null);
        }

        // ---- cloning ----

        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var copy = original.ShallowCopy();
                copy.objName = original.objName + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone;
            suspend++;
            try
            {
                clone = CloneTree(src, null, map, pairs);
                foreach (var (from, to) in pairs)
                    CopyFields(from, to, map, 0);
            }
            finally
            {
                suspend--;
            }
            clone.objName = src.objName + "(Clone)";
            var t = clone.transform;
            t.localPos = position ?? src.transform.position;
            t.localRot = rotation ?? src.transform.rotation;
            if (suspend == 0)
                UpdateTree(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.objName) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            dst.activeFlag = src.activeFlag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            var t = dst.transform;
            t.localPos = src.transform.localPos;
            t.localRot = src.transform.localRot;
            t.localScl = src.transform.localScl;
            if (parent != null)
            {
                t.parentTr = parent.transform;
                parent.transform.children.Add(t);
            }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = dst;
                dst.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children)
                CloneTree(child.go, dst, map, pairs);
            return dst;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        // Unity's rule for script fields; a stand-in's own state (fields of types in this assembly) is copied whole.
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list))
                return list;
            list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    if (t.Assembly == stubs)
                        list.Add(f);
                    else if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        list.Add(f);
                }
            fieldCache[type] = list;
            return list;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == stubs)
                return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null)
                return null;
            if (v is Object o)
                return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsValueType || v is string)
                return v;
            if (depth > 10)
                return null;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && v is IList list)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in list)
                    n.Add(CopyValue(e, map, depth + 1));
                return n;
            }
            if (t.IsGenericType && v is IDictionary dict)
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict)
                    n[e.Key] = CopyValue(e.Value, map, depth + 1);
                return n;
            }
            if (t.Assembly == typeof(object).Assembly || v is Delegate)
                return v;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
