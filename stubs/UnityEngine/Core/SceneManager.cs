// Stand-in for Unity's SceneManager: loads the scenes of the host's build list by running their registered builders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        internal sealed class Record { public string name, path; public int buildIndex; public bool loaded; }

        internal const int DontDestroyScene = -1;
        internal static List<string> s_BuildScenes = new List<string>();
        internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, Record> s_Scenes = new Dictionary<int, Record>();
        static readonly List<int> s_Loaded = new List<int>();
        static int s_Active, s_NextHandle;
        static (string name, LoadSceneMode mode)? s_Pending;
        static bool s_Loading;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static int ActiveSceneHandle => s_Active;
        internal static Record Get(int handle) => s_Scenes.TryGetValue(handle, out var r) ? r : null;

        internal static void ResetScenes()
        {
            s_BuildScenes = new List<string>();
            s_Builders.Clear(); s_Scenes.Clear(); s_Loaded.Clear(); s_Pending = null;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            s_Scenes[DontDestroyScene] = new Record { name = "DontDestroyOnLoad", path = "", buildIndex = -1, loaded = true };
            s_Active = NewScene("Untitled", -1);
        }

        static SceneManager() => ResetScenes();

        static int NewScene(string name, int buildIndex)
        {
            int h = ++s_NextHandle;
            s_Scenes[h] = new Record { name = name, buildIndex = buildIndex, path = buildIndex >= 0 ? SceneUtility.GetScenePathByBuildIndex(buildIndex) : "", loaded = true };
            s_Loaded.Add(h);
            return h;
        }

        public static int sceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => s_BuildScenes.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!s_Loaded.Contains(scene.m_Handle)) return false;
            var old = new Scene(s_Active);
            s_Active = scene.m_Handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(h => s_Scenes[h].name == name || s_Scenes[h].path == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Loaded.FirstOrDefault(h => s_Scenes[h].buildIndex == buildIndex));

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_BuildScenes.Count ? s_BuildScenes[buildIndex] : null;

        // Inside a frame or a load, the load happens at the frame's end, as in Unity; outside (a run's setup) it happens now.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineHost.s_InFrame || s_Loading) s_Pending = (sceneName, mode);
            else LoadNow(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Exists(sceneName)) { Error(sceneName); return null; }
            var op = new AsyncOperation { m_Work = () => LoadNow(sceneName, mode) };
            EngineHost.s_PendingOps.Add(op);
            return op;
        }

        static bool Exists(string name) => s_BuildScenes.Contains(name) || s_Builders.ContainsKey(name);
        static void Error(string name) => Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        internal static void RunPendingLoad()
        {
            if (s_Pending is var (name, mode)) { s_Pending = null; LoadNow(name, mode); }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (!Exists(name)) { Error(name); return; }
            s_Loading = true;
            try { Load(name, mode); }
            finally { s_Loading = false; }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var h in s_Loaded.ToArray()) Unload(h);
            // A scene loaded by a builder name that is not in the build list gets build index -1
            // and an empty path, while a scene loaded in Unity always has an asset path.
            int handle = NewScene(name, s_BuildScenes.IndexOf(name));
            var old = new Scene(s_Active);
            var scene = new Scene(handle);
            int previous = s_Active;
            s_Active = handle;
            // A scene's contents come from the builder registered under its name, and a name with
            // no builder loads as an empty scene, while Unity reads the scene asset.
            if (s_Builders.TryGetValue(name, out var build)) EngineHost.BuildScene(build);
            if (mode == LoadSceneMode.Additive) s_Active = s_Loaded.Contains(previous) ? previous : handle;
            Time.LevelLoaded();
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(int handle)
        {
            foreach (var go in EngineHost.LiveGameObjects().Where(g => g.m_Scene == handle && g.transform.m_Parent == null).ToArray())
                EngineHost.DestroyGameObject(go);
            s_Loaded.Remove(handle);
            s_Scenes[handle].loaded = false;
            sceneUnloaded?.Invoke(new Scene(handle));
            if (s_Active == handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : handle;
        }
    }
}
