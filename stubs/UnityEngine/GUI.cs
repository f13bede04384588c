// Stand-in for UnityEngine's immediate-mode drawing (GL) and GUI (GUI, GUILayout, GUIStyle):
// nothing is drawn; a window's function is called and the labels and buttons it lays out are kept
// for the frame (Engine.GuiWindows), and a button is pressed by its text (Engine.PressGuiButton).

namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int QUADS = 7;

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Color(Color c)
        {
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;
    }

    public static class GUILayout
    {
        // What the windows of this frame's OnGUI hold, one line a window; the button text pressed for the next OnGUI.
        internal static readonly System.Collections.Generic.List<string> windows = new System.Collections.Generic.List<string>();
        internal static string pressed;
        static System.Text.StringBuilder window;

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            window = new System.Text.StringBuilder("window " + id + (string.IsNullOrEmpty(text) ? "" : " \"" + text + "\""));
            func(id);
            windows.Add(window.ToString());
            window = null;
            return screenRect;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            window?.Append(" [button \"" + text + "\"]");
            if (window == null || pressed != text)
                return false;
            pressed = null;
            return true;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            window?.Append(" \"" + text + "\"");
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
