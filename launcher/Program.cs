// The start: the Unity player's part and no more. It loads the first scene (or the one named on
// the command line, as pressing Play on one scene in the editor), runs frames at 60 a second in real
// time, turns typed lines into the player's mouse and keys, and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float FrameTime = 1f / 60f;
    static float waitUntil;
    static GameObject hovered;
    // The field point of the last `mouse`: the cursor stays over it while the camera moves (selecting a
    // party pans the camera to it), until a press elsewhere.
    static Vector3? fieldPoint;

    static int Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        // The documents folder (where the game keeps its save) exists in a user's home, as on a desktop,
        // also in a home that does not exist yet (the unverified path is HOME itself, not "").
        System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify) + "/Documents");
        Engine.urlOpened += url => Console.WriteLine("[open url] " + url);
        Scenes.Register();
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "Logo");

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        });
        reader.IsBackground = true;
        reader.Start();

        var clock = Stopwatch.StartNew();
        double next = 0;
        while (!Engine.quitRequested)
        {
            while (Time.realtimeSinceStartup >= waitUntil && lines.TryTake(out var line))
            {
                try
                {
                    Run(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
                if (Engine.quitRequested) break;
            }
            if (Engine.quitRequested) break;
            if (fieldPoint is Vector3 point && Camera.main) Engine.SetMousePosition(Camera.main.WorldToScreenPoint(point));
            Engine.Step(FrameTime);
            next += FrameTime;
            var ahead = next - clock.Elapsed.TotalSeconds;
            if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
        return 0;
    }

    static void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        var words = line.Split(' ', 2);
        var rest = words.Length > 1 ? words[1].Trim() : "";
        // A press or a move takes the mouse off what it hovered, and the tooltip with it.
        if (words[0] is "click" or "rclick" or "dclick" or "drag" or "mouse") hovered = null;
        if (words[0] is "click" or "rclick" or "dclick" or "drag" or "hover") fieldPoint = null;
        switch (words[0])
        {
            case "quit": Engine.quitRequested = true; break;
            case "wait": waitUntil = Time.realtimeSinceStartup + Number(rest); break;
            case "show": Show(); break;
            case "click":
                if (!Engine.PressGuiButton(rest.Trim('"'))) Click(Find(rest), -1, "OnClick");
                break;
            case "rclick": Click(Find(rest), -2, "OnClick"); break;
            case "dclick": Click(Find(rest), -1, "OnDoubleClick"); break;
            case "hover":
                // The mouse rests there: NGUI's tooltip (hidden when the hover moves) is asked for after the hover.
                hovered = Find(rest);
                UITooltip.Show(null);
                hovered.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
                hovered.SendMessage("OnTooltip", true, SendMessageOptions.DontRequireReceiver);
                break;
            case "drag":
            {
                var (from, to) = Split(rest);
                var a = Find(from);
                var named = Find(to);
                UICamera.currentTouchID = -1;
                // NGUI's order: over the target, the drag ends, then the drop lands.
                a.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
                // The target is where NGUI's raycast hits: the topmost collider lying over the named object
                // (itself or its children), the dragged one aside, whose collider is off while it is dragged.
                var b = named.GetComponentsInChildren<Transform>().Select(t => t.gameObject).LastOrDefault(g => g != a
                    && (g.GetComponent<Collider>() is Collider c && c.enabled || g.GetComponent<Collider2D>() is Collider2D c2 && c2.enabled)) ?? named;
                b.SendMessage("OnDragOver", a, SendMessageOptions.DontRequireReceiver);
                a.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
                b.SendMessage("OnDrop", a, SendMessageOptions.DontRequireReceiver);
                break;
            }
            case "type":
            {
                var (name, text) = Split(rest);
                Find(name).GetComponent<UIInput>().value = text;
                break;
            }
            case "submit": Find(rest).SendMessage("OnSubmit", SendMessageOptions.DontRequireReceiver); break;
            case "toggle":
            {
                var (name, state) = Split(rest);
                Find(name).GetComponent<UIToggle>().value = state == "on";
                break;
            }
            case "slide":
            {
                var (name, value) = Split(rest);
                Find(name).GetComponent<UISlider>().value = Number(value);
                break;
            }
            case "pick":
            {
                var (name, item) = Split(rest);
                Find(name).GetComponent<UIPopupList>().value = item;
                break;
            }
            case "key":
                if (Enum.TryParse<KeyCode>(rest, out var key)) Engine.PressKey(key);
                else Engine.PressButton(rest);
                break;
            case "hold": Engine.SetButton(rest, true); break;
            case "release": Engine.SetButton(rest, false); break;
            case "mouse":
            {
                var (x, z) = Split(rest);
                if (!Camera.main) throw new Exception("no camera");
                fieldPoint = new Vector3(Number(x), 0f, Number(z));
                break;
            }
            default: Console.WriteLine("! unknown command: " + words[0]); break;
        }
    }

    static (string, string) Split(string text)
    {
        // A name with spaces can be quoted: "Stage Button" on
        if (text.StartsWith("\""))
        {
            var end = text.IndexOf('"', 1);
            return (text.Substring(1, end - 1), text.Substring(end + 1).Trim());
        }
        var words = text.Split(' ', 2);
        return (words[0], words.Length > 1 ? words[1].Trim() : "");
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static string PathOf(GameObject go)
    {
        var t = go.transform;
        var path = go.name;
        while ((t = t.parent) != null) path = t.name + "/" + path;
        return path;
    }

    /// <summary>
    /// An active GameObject by name or by the end of its path.
    /// </summary>
    static GameObject Find(string name)
    {
        name = name.Trim('"');
        var found = Engine.AllObjects().Where(g => g.activeInHierarchy
            && (g.name == name || PathOf(g) == name || PathOf(g).EndsWith("/" + name))).ToList();
        if (found.Count == 0) throw new Exception("not found: " + name);
        return found[found.Count - 1];
    }

    static void Click(GameObject go, int touchID, string message)
    {
        var button = go.GetComponent<UIButton>();
        if (button && !button.isEnabled)
        {
            Console.WriteLine("(disabled) " + go.name);
            return;
        }
        UICamera.currentTouchID = touchID;
        go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        UICamera.currentTouchID = -1;
    }

    static string Quote(UILabel label)
    {
        return label ? "\"" + (label.text ?? "").Replace("\n", "\\n") + "\"" : "";
    }

    /// <summary>
    /// Prints the visible widgets of the screen.
    /// </summary>
    static void Show()
    {
        Console.WriteLine("== " + SceneManager.GetActiveScene().name);
        if (hovered && hovered.activeInHierarchy && UITooltip.text != null)
            Console.WriteLine(PathOf(hovered) + " [tooltip \"" + UITooltip.text.Replace("\n", "\\n") + "\"]");
        foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
        {
            var parts = new System.Collections.Generic.List<string>();
            // A button's or toggle's own label is printed on its line.
            var parent = go.transform.parent;
            var owned = parent && (parent.GetComponent<UIButton>() || parent.GetComponent<UIToggle>());
            var label = go.GetComponent<UILabel>();
            if (label && label.enabled && !owned && !string.IsNullOrEmpty(label.text)) parts.Add(Quote(label));
            var button = go.GetComponent<UIButton>();
            if (button) parts.Add((button.isEnabled ? "[button " : "[button, disabled ") + Quote(go.GetComponentInChildren<UILabel>()) + "]");
            var input = go.GetComponent<UIInput>();
            if (input) parts.Add("[input \"" + input.value + "\"]");
            var toggle = go.GetComponent<UIToggle>();
            if (toggle) parts.Add((toggle.value ? "[on " : "[off ") + Quote(go.GetComponentInChildren<UILabel>()) + "]");
            var slider = go.GetComponent<UISlider>();
            if (slider) parts.Add("[slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
            var popup = go.GetComponent<UIPopupList>();
            if (popup) parts.Add("[pick " + popup.value + ": " + string.Join(", ", popup.items) + "]");
            var sprite = go.GetComponent<UISprite>();
            if (sprite && sprite.fillAmount < 1f) parts.Add("[gauge " + sprite.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) + "]");
            if (parts.Count > 0) Console.WriteLine(PathOf(go) + " " + string.Join(" ", parts));
        }
        // The GUI windows drawn over the screen (labels and buttons; click presses a button by its text).
        foreach (var window in Engine.GuiWindows()) Console.WriteLine("GUI " + window);
    }
}
