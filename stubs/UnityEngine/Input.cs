// Stand-in for UnityEngine.Input: named buttons, axes, keys and the mouse, fed through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Backslash = 92,
        LeftControl = 306
    }

    public static class Input
    {
        // Names (buttons) and key codes (as "#code") share one set of held/pressed states.
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly HashSet<string> down = new HashSet<string>();
        static readonly HashSet<string> heldLast = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetButton(string name) { return held.Contains(name) || down.Contains(name); }
        public static bool GetButtonDown(string name) { return down.Contains(name); }
        public static bool GetKey(KeyCode key) { return GetButton(Key(key)); }
        public static bool GetKeyDown(KeyCode key) { return GetButtonDown(Key(key)); }

        public static float GetAxis(string name)
        {
            axes.TryGetValue(name, out float v);
            return v;
        }

        internal static string Key(KeyCode key) { return "#" + (int)key; }

        // Called at the start of a frame: one-frame presses and newly held inputs count as down.
        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            foreach (var h in held)
                if (!heldLast.Contains(h))
                    down.Add(h);
            pressed.Clear();
            heldLast.Clear();
            heldLast.UnionWith(held);
        }

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
            down.Clear();
            heldLast.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
