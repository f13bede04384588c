using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine and the save data are static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
    // Every test run gets its own home folder, so the save file (kept under the documents folder) is the test's own.
    [ModuleInitializer]
    internal static void Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        UnityEngine.Engine.log = _ => { };
    }
}
