// Stand-in for the Unity engine's UnityEngine.SceneManagement (Scene, SceneManager): written from the callers in
// this repository, not the engine itself. A scene is a name and the root objects made while it was loading; what a
// scene name creates is registered by the host (EngineLoop.RegisterScene). LoadScene takes effect at the end of the
// current frame (at once when called outside a frame); a single load destroys every object not kept by
// DontDestroyOnLoad, then raises sceneUnloaded, activeSceneChanged and sceneLoaded. The first load also runs the
// [RuntimeInitializeOnLoadMethod] methods (BeforeSceneLoad ones before it, the others after it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    internal sealed class SceneData
    {
        private static int _nextHandle;
        public readonly int Handle = ++_nextHandle;
        public string Name;
        public int BuildIndex = -1;
        public bool IsLoaded = true;
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        internal SceneData Data => _data;

        public int handle => _data?.Handle ?? 0;
        public string name { get => _data?.Name; set { if (_data != null) _data.Name = value; } }
        /// <summary>
        /// Builds the path from the name under Assets/Scenes in this stub, unlike Unity, which
        /// gives the path of the scene asset itself.
        /// </summary>
        public string path => _data == null ? null : "Assets/Scenes/" + _data.Name + ".unity";
        public int buildIndex => _data?.BuildIndex ?? -1;
        public bool IsValid() => _data != null;

        public GameObject[] GetRootGameObjects()
        {
            var data = _data;
            return GameObject.All.Where(g => g && !g.IsAsset && g.transform.parent == null && g.SceneData == data).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) => a._data == b._data;
        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
        public bool Equals(Scene other) => _data == other._data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> Registered = new List<(string, Action)>();
        private static readonly List<SceneData> Loaded = new List<SceneData>();
        private static SceneData _active;
        private static SceneData _dontDestroy;
        private static bool _initializersRan;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // Objects made before any scene is loaded belong to an untitled scene, as in the engine's first scene.
        internal static SceneData ActiveSceneData
        {
            get
            {
                if (_active == null) { _active = new SceneData { Name = "", BuildIndex = 0 }; Loaded.Add(_active); }
                return _active;
            }
        }

        internal static SceneData DontDestroyScene => _dontDestroy ??= new SceneData { Name = "DontDestroyOnLoad" };

        internal static void Register(string name, Action build)
        {
            Registered.RemoveAll(r => r.name == name);
            Registered.Add((name, build));
        }

        internal static void ResetScenes()
        {
            Loaded.Clear();
            _active = null;
            _dontDestroy = null;
        }

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static Scene GetSceneByName(string name) => new Scene(Loaded.FirstOrDefault(s => s.Name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(Loaded.FirstOrDefault(s => s.BuildIndex == buildIndex));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        /// <summary>
        /// Returns a default, invalid Scene and ignores localPhysicsMode in this stub, unlike
        /// Unity, which returns the scene being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return default; }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineLoop.InFrame) EngineLoop.EndOfFrameActions.Add(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        // Loads at the end of the first frame in which allowSceneActivation is true; progress stops at 0.9 until then.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Progress is 0.9 from the start in this stub, while Unity's rises from 0 as loading
            // goes on.
            var op = new AsyncOperation { progress = 0.9f };
            void Try()
            {
                if (op.allowSceneActivation) { Load(sceneName, mode); op.Complete(); }
                else EngineLoop.EndOfFrameActions.Add(Try);
            }
            EngineLoop.EndOfFrameActions.Add(Try);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (scene.Data == null || !Loaded.Contains(scene.Data)) return null;
            EngineLoop.EndOfFrameActions.Add(() => { Unload(scene.Data); op.Complete(); });
            return op;
        }

        /// <summary>
        /// Build indices here are positions in the registration order, unlike Unity, which takes
        /// them from the Build Settings scene list.
        /// </summary>
        private static string NameOf(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Registered.Count ? Registered[buildIndex].name : throw new ArgumentException($"Scene with build index {buildIndex} is not registered.");

        private static void Unload(SceneData data)
        {
            foreach (var root in new Scene(data).GetRootGameObjects()) Object.DestroyNow(root);
            data.IsLoaded = false;
            Loaded.Remove(data);
            if (_active == data) _active = Loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            var index = Registered.FindIndex(r => r.name == sceneName);
            // An unregistered scene still loads here, empty, after a warning; Unity logs an error
            // and loads nothing for a scene missing from the build.
            if (index < 0)
                Debug.LogWarning($"Scene '{sceneName}' is not registered with EngineLoop.RegisterScene: it loads empty.");
            var first = !_initializersRan;
            if (first) { _initializersRan = true; RunInitializers(true); }

            var old = _active;
            if (mode == LoadSceneMode.Single)
                foreach (var data in Loaded.ToArray()) Unload(data);

            var scene = new SceneData { Name = sceneName, BuildIndex = index };
            Loaded.Add(scene);
            var previousActive = _active;
            if (mode == LoadSceneMode.Single || _active == null)
            {
                _active = scene;
                activeSceneChanged?.Invoke(new Scene(previousActive ?? old), new Scene(scene));
            }
            // Objects made by the scene's builder belong to the new scene.
            var keepActive = _active;
            _active = scene;
            if (index >= 0) EngineLoop.Guard(Registered[index].build);
            _active = keepActive;
            Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(scene), mode);
            if (first) RunInitializers(false);
        }

        private static void RunInitializers(bool beforeSceneLoad)
        {
            var stub = typeof(SceneManager).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != stub && !asm.GetReferencedAssemblies().Any(a => a.Name == stub.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || m.GetParameters().Length != 0) continue;
                        if ((attr.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == beforeSceneLoad) continue;
                        EngineLoop.Guard(() => m.Invoke(null, null));
                    }
            }
        }
    }
}
