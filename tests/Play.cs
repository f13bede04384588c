using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the game as the launcher does: scenes loaded by name, frames stepped, widgets clicked by name.
/// </summary>
static class Play
{
    /// <summary>A fresh engine with the game's scenes registered, then the scene loaded.</summary>
    public static void Start(string scene)
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Step();
    }

    /// <summary>
    /// Steps frames until the condition holds; false after the time limit (game seconds).
    /// With realTime, each frame also waits its 1/60 s, so background work (a web request) can finish.
    /// </summary>
    public static bool Until(Func<bool> condition, float seconds = 30f, bool realTime = false)
    {
        for (int i = 0; i < seconds * 60f; i++)
        {
            if (condition()) return true;
            Engine.Step();
            if (realTime) System.Threading.Thread.Sleep(16);
        }
        return condition();
    }

    /// <summary>The launcher in its own process at a scene, with its own home; typed lines go to its input, its screen comes out.</summary>
    public static Process Launcher(string scene, string home)
    {
        var bin = AppContext.BaseDirectory.TrimEnd('/');
        var launcher = Path.GetFullPath(Path.Combine(bin, "../../../../launcher/bin", Path.GetFileName(Path.GetDirectoryName(bin)), "net10.0/Launcher.dll"));
        var info = new ProcessStartInfo("dotnet", "\"" + launcher + "\" " + scene)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8
        };
        info.Environment["HOME"] = home;
        return Process.Start(info);
    }

    /// <summary>Launch's home: a folder not made yet when the launcher starts.</summary>
    public static readonly string launchHome = Path.Combine(Path.GetTempPath(), "game-launch-" + Environment.ProcessId);

    /// <summary>The launcher at a scene from a home not made yet, fed the typed lines, then quit; what it printed.</summary>
    public static string Launch(string scene, params string[] lines)
    {
        if (Directory.Exists(launchHome)) Directory.Delete(launchHome, true);
        using var process = Launcher(scene, launchHome);
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (var line in lines.Append("quit")) process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
        if (!process.WaitForExit(60000)) process.Kill();
        return output.Result;
    }

    public static GameObject Find(string name)
    {
        return Engine.AllObjects().LastOrDefault(g => g.activeInHierarchy && g.name == name);
    }

    public static void Click(string name, int touchID = -1, string message = "OnClick")
    {
        var go = Find(name) ?? throw new Exception("not found: " + name);
        UICamera.currentTouchID = touchID;
        go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        UICamera.currentTouchID = -1;
        Engine.Step();
    }

    /// <summary>Drags one object onto another in NGUI's order: the drag ends, then the drop lands.</summary>
    public static void Drag(string from, string to)
    {
        var a = Find(from) ?? throw new Exception("not found: " + from);
        var b = Find(to) ?? throw new Exception("not found: " + to);
        UICamera.currentTouchID = -1;
        a.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
        a.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
        b.SendMessage("OnDrop", a, SendMessageOptions.DontRequireReceiver);
        Engine.Step();
    }

    /// <summary>True while a visible label shows the text.</summary>
    public static bool Shows(string text)
    {
        return Engine.AllObjects().Any(g => g.activeInHierarchy && g.GetComponent<UILabel>() is UILabel l && l.text != null && l.text.Contains(text));
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// A battle stage opened directly (a SingleTest battle with the preset members), stepped until
    /// the opening is over and time runs. setup changes the shared BattleData first.
    /// </summary>
    public static BattleManager Battle(Action<BattleData> setup = null, string scene = "Hakurei")
    {
        Engine.Reset();
        Scenes.Register();
        // the shared BattleData afresh, with its preset members
        UnityEngine.Object.DestroyImmediate(BattleDataAsset.Get());
        setup?.Invoke(BattleDataAsset.Get());
        SceneManager.LoadScene(scene);
        Until(() => BattleManager.exists && BattleTime.time > 0f, 60f);
        return BattleManager.instance;
    }

    /// <summary>The cursor over a field point (the launcher's `mouse X Z`), then one frame so it picks what is under it.</summary>
    public static void Mouse(float x, float z)
    {
        Engine.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x, 0f, z)));
        Engine.Step();
    }

    /// <summary>An input button held down for one frame (the launcher's `key BUTTON`).</summary>
    public static void Key(string button)
    {
        Engine.PressButton(button);
        Engine.Step();
    }

    /// <summary>
    /// Steps until the condition holds, reading any story cut-in through: each finished line is
    /// collected in lines, then clicked on (Next); with skip, the cut-in's Skip is clicked instead.
    /// </summary>
    public static bool Talk(Func<bool> condition, System.Collections.Generic.List<string> lines = null, bool skip = false, float seconds = 60f)
    {
        return Until(() =>
        {
            if (condition()) return true;
            if (skip && Find("Skip") != null) Click("Skip");
            else if (Find("Next") is GameObject next)
            {
                lines?.Add(next.transform.parent.GetComponentInChildren<UILabel>().text);
                Click("Next");
            }
            return condition();
        }, seconds);
    }

    /// <summary>
    /// Scenario → scenario 1, chapter → Decide → the pre-match talk skipped → Matching; with battle,
    /// → Decide → the battle, stepped until its opening talk is read and time runs.
    /// </summary>
    public static BattleManager Chapter(int chapter, bool battle = true)
    {
        Start("Scenario");
        Click("Scenario 1");
        Click("Chapter 1-" + chapter);
        Click("Decide");
        Talk(() => Scene == "Matching" && Find("Decide") != null, skip: true);
        if (!battle) return null;
        Click("Decide");
        Talk(() => BattleManager.exists && BattleTime.time > 0f, skip: true);
        return BattleManager.instance;
    }

    /// <summary>
    /// Battle time runs on a real-time clock; this moves it forward at once (as a network time sync does), then one frame.
    /// </summary>
    public static void Skip(float seconds)
    {
        BattleTime.Sync(BattleTime.time + seconds);
        Engine.Step();
    }
}
