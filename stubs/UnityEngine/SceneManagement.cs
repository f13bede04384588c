// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders registered through Engine.RegisterScene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public string name { get { return SceneManager.Find(handle)?.name; } }
        public bool isLoaded { get { return SceneManager.Find(handle) != null; } }
    }

    public static class SceneManager
    {
        internal sealed class Loaded
        {
            public int handle;
            public string name;
        }

        internal const int DontDestroyHandle = -1;
        internal static readonly List<(string name, Action build)> registered = new List<(string name, Action build)>();
        static readonly List<Loaded> loaded = new List<Loaded>();
        static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> pending =
            new List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)>();
        static Loaded active, building;
        static int nextHandle = 1;

        // New objects join the scene being built, else the active one.
        internal static int CurrentHandle { get { return building?.handle ?? active?.handle ?? 0; } }

        internal static Loaded Find(int handle) { return loaded.Find(s => s.handle == handle); }

        static bool Known(string name)
        {
            if (registered.Exists(r => r.name == name))
                return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        public static void LoadScene(string sceneName)
        {
            if (Known(sceneName))
                pending.Add((sceneName, LoadSceneMode.Single, false, null));
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= registered.Count)
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
            else
                LoadScene(registered[sceneBuildIndex].name);
        }

        /// <summary>
        /// The operation is marked done at the next ProcessPending, whereas Unity may spread the
        /// load over several frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName))
                return null;
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, false, op));
            return op;
        }

        /// <summary>
        /// Unity refuses to unload the last loaded scene, but here it is queued, and Unload then
        /// leaves no active scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!loaded.Exists(s => s.name == sceneName))
                throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            pending.Add((sceneName, LoadSceneMode.Single, true, op));
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { handle = active?.handle ?? 0 }; }

        public static Scene GetSceneByName(string name)
        {
            return new Scene { handle = loaded.Find(s => s.name == name)?.handle ?? 0 };
        }

        public static bool SetActiveScene(Scene scene)
        {
            var s = Find(scene.handle);
            if (s == null)
                return false;
            active = s;
            return true;
        }

        // Runs at the start of a frame: what was asked for during the previous one.
        internal static void ProcessPending()
        {
            var ops = pending.ToArray();
            pending.Clear();
            foreach (var (name, mode, unload, op) in ops)
            {
                if (unload)
                    Unload(name);
                else
                    Load(name, mode);
                if (op != null)
                    op.isDone = true;
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var build = registered.Find(r => r.name == name).build;
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroyRoots(h => h != DontDestroyHandle);
                loaded.Clear();
                active = null;
            }
            var scene = new Loaded { handle = nextHandle++, name = name };
            loaded.Add(scene);
            active ??= scene;
            building = scene;
            Engine.suspend++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.suspend--;
                building = null;
            }
            // As after deserialising a scene: every object is whole before the first Awake.
            Engine.UpdateAll();
        }

        static void Unload(string name)
        {
            var scene = loaded.Find(s => s.name == name);
            if (scene == null)
                return;
            Engine.DestroyRoots(h => h == scene.handle);
            loaded.Remove(scene);
            if (active == scene)
                active = loaded.Count > 0 ? loaded[0] : null;
        }

        internal static void Reset()
        {
            loaded.Clear();
            pending.Clear();
            active = building = null;
        }
    }
}
