// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode). Scene files do not exist headless:
// loading a scene unloads the old one's objects and calls the builder registered with EngineStandIn.RegisterScene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal string name;
        internal bool isLoaded;
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData d) { m_Data = d; }

        public bool isLoaded => m_Data != null && m_Data.isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            var d = m_Data;
            return Engine.SceneObjects().Where(g => g.m_Scene == d && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly List<KeyValuePair<string, Action>> s_Builders = new List<KeyValuePair<string, Action>>();
        internal static readonly List<SceneData> s_Loaded = new List<SceneData>();
        internal static SceneData s_DontDestroy, s_Active, s_Building;
        static readonly List<Action> s_Pending = new List<Action>();   // loads requested during a frame

        static SceneManager() { ResetState(); }

        internal static void ResetState()
        {
            s_Builders.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            s_Active = new SceneData { name = "Untitled", isLoaded = true };
            s_Loaded.Add(s_Active);
            s_Building = null;
        }

        internal static SceneData SceneForNewObjects => s_Building ?? s_Active;

        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.name == name));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The build index here is the position of the builder in registration order, where Unity
        /// uses the build settings order; an index out of range gives a null name, which
        /// CheckBuilder refuses.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        /// <summary>
        /// Outside a frame the scene is built at once, before this returns, whereas Unity always
        /// finishes LoadScene in the next frame; during a frame the load waits in s_Pending until
        /// RunPending.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!CheckBuilder(sceneName)) return;
            if (Engine.s_InFrame) s_Pending.Add(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!CheckBuilder(sceneName)) return null;
            var op = new AsyncOperation();
            EngineStandIn.QueueNextFrame(op, () => { Load(sceneName, mode); });
            return op;
        }

        /// <summary>
        /// Any loaded scene, even the only one, is unloaded here, whereas Unity refuses to unload
        /// the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var s = s_Loaded.FirstOrDefault(x => x.name == sceneName);
            if (s == null) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            EngineStandIn.QueueNextFrame(op, () => Unload(s));
            return op;
        }

        static string NameOf(int index) => index >= 0 && index < s_Builders.Count ? s_Builders[index].Key : null;

        static bool CheckBuilder(string sceneName)
        {
            if (s_Builders.Any(b => b.Key == sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        internal static void RunPending()
        {
            while (s_Pending.Count > 0)
            {
                var a = s_Pending[0];
                s_Pending.RemoveAt(0);
                a();
            }
        }

        static void Unload(SceneData s)
        {
            foreach (var go in Engine.SceneObjects().Where(g => g.m_Scene == s && g.transform.parent == null).ToArray())
                Engine.DestroyNow(go);
            s.isLoaded = false;
            s_Loaded.Remove(s);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var builder = s_Builders.First(b => b.Key == sceneName).Value;
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Loaded.ToArray()) Unload(old);
            var scene = new SceneData { name = sceneName, isLoaded = true };
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            var previous = s_Building;
            s_Building = scene;
            Engine.BeginDefer();
            try { builder(); }
            finally
            {
                s_Building = previous;
                Engine.EndDefer();
            }
        }
    }
}
