// Stand-in for UnityEngine.SceneManagement (Unity engine). Scene content is not written here:
// LoadScene makes an empty scene of that name; objects created later belong to the active scene.
// Loads and unloads complete on the next frame, as Unity's do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public bool loaded;
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data?.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return Engine.AllObjects().Where(g => g.transform.parent == null && g.sceneData == d).ToArray();
        }
    }

    public sealed class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<Action> pending = new List<Action>();
        internal static SceneData ActiveData;
        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static Scene GetActiveScene() { return new Scene(ActiveData); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.data == DontDestroyScene) return false;
            ActiveData = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            pending.Add(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in scenes.ToList()) Unload(s);
                var data = new SceneData { name = sceneName, loaded = true };
                scenes.Add(data);
                if (mode == LoadSceneMode.Single || ActiveData == null) ActiveData = data;
                sceneLoaded?.Invoke(new Scene(data), mode);
            });
        }

        /// <summary>
        /// Unity refuses to unload the last loaded scene and returns null, but here it is unloaded
        /// like any other and leaves no active scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                var s = scenes.FirstOrDefault(x => x.name == sceneName);
                if (s != null) Unload(s);
                op.isDone = true;
            });
            return op;
        }

        static void Unload(SceneData s)
        {
            foreach (var root in new Scene(s).GetRootGameObjects()) root.DestroyNow();
            s.loaded = false;
            scenes.Remove(s);
            if (ActiveData == s) ActiveData = scenes.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(s));
        }

        internal static void Begin(string firstScene)
        {
            var data = new SceneData { name = firstScene, loaded = true };
            scenes.Add(data);
            ActiveData = data;
        }

        internal static void End()
        {
            scenes.Clear(); pending.Clear();
            ActiveData = null;
        }

        internal static void ProcessPending()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var op in now)
            {
                try { op(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
