// Stand-in for the Unity engine's Application, Debug, PlayerPrefs, Random, JsonUtility and Resources: written from
// the callers in this repository, not the engine itself.
// Paths lie under one folder: $UNITY_STANDIN_ROOT, or <temp>/unity-standin when it is not set
// (persistentDataPath = <root>/persistent, dataPath = <root>/data, streamingAssetsPath = <root>/data/StreamingAssets,
// temporaryCachePath = <root>/cache). Resources.Load reads text assets from <root>/data/Resources/<path>.<ext>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27,
        tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38,
        EmbeddedLinuxArm64 = 39, VisionOS = 47
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static readonly string Root = Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT") is string r && r.Length > 0
            ? r : Path.Combine(Path.GetTempPath(), "unity-standin");

        private static string Folder(params string[] parts)
        {
            var p = Path.Combine(new[] { Root }.Concat(parts).ToArray());
            Directory.CreateDirectory(p);
            return p;
        }

        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder("data");
        public static string streamingAssetsPath => Folder("data", "StreamingAssets");
        public static string temporaryCachePath => Folder("cache");

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static bool isMobilePlatform => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        // The game is built for Windows (the launcher starts it), so the player reports Windows wherever it runs.
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Settable here and read from UNITY_STANDIN_VERSION, while the engine's version,
        /// productName, identifier and absoluteURL are read-only.
        /// </summary>
        public static string version { get; set; } = Environment.GetEnvironmentVariable("UNITY_STANDIN_VERSION") ?? "1.0.0";
        public static string productName { get; set; } = "Activity";
        public static string identifier { get; set; } = "";
        public static string absoluteURL { get; set; } = "";
        public static bool genuine => true;
        /// <summary>
        /// Fixed values in this stub. The engine reports the operating system's language and checks
        /// the actual network for internetReachability.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action<string> deepLinkActivated;
        public static event Action<bool> focusChanged;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        // A message logged by a log handler itself is not handed to the handlers again (no endless recursion).
        [ThreadStatic] private static bool _raisingLog;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (_raisingLog) return;
            _raisingLog = true;
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                // As in the engine, a failing log handler never reaches the code that logged.
                Console.Error.WriteLine("[Exception] log handler: " + e);
            }
            finally { _raisingLog = false; }
        }

        // Host hook: the app opened by a link, as the engine hands it on: absoluteURL set and deepLinkActivated raised,
        // in the loop's context (as EngineLoop.SetFocus).
        public static void OpenDeepLink(string url) => EngineLoop.InLoopContext(() =>
        {
            absoluteURL = url;
            deepLinkActivated?.Invoke(url);
        });

        public static bool QuitRequested { get; private set; }

        public static void Quit() => Quit(0);

        // As the player does on quitting: OnApplicationQuit to every behaviour, the quitting event, then every object
        // is destroyed (OnDisable/OnDestroy) and PlayerPrefs saved. QuitRequested tells the host to stop its frames.
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Cast<Func<bool>>().Any(f => !f())) return;
            QuitRequested = true;
            ExitCode = exitCode;
            EngineLoop.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
            EngineLoop.DestroyAll();
            PlayerPrefs.Save();
        }

        public static int ExitCode { get; private set; }

        internal static void SetFocus(bool focus)
        {
            isFocused = focus;
            focusChanged?.Invoke(focus);
        }

        /// <summary>
        /// Only logs the url; the engine opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static bool HasUserAuthorization(UserAuthorization mode) => false;
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }

    internal sealed class ConsoleLogger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        /// <summary>
        /// Stored but never checked by Debug.Write, so every log type is written. The engine's
        /// logger drops messages that filterLogType does not allow.
        /// </summary>
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(LogType logType, object message) => Debug.Write(logType, message, null);
        public void Log(object message) => Debug.Write(LogType.Log, message, null);
        public void LogWarning(string tag, object message) => Debug.Write(LogType.Warning, tag + ": " + message, null);
        public void LogError(string tag, object message) => Debug.Write(LogType.Error, tag + ": " + message, null);
        public void LogException(Exception exception) => Debug.LogException(exception);
    }

    // Writes to the console (errors, asserts and exceptions to stderr) and raises Application.logMessageReceived.
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new ConsoleLogger();

        internal static void Write(LogType type, object message, string stackTrace)
        {
            if (!unityLogger.logEnabled) return;
            var text = message?.ToString() ?? "Null";
            var line = type == LogType.Log ? text : $"[{type}] {text}";
            if (type == LogType.Log || type == LogType.Warning) Console.Out.WriteLine(line);
            else Console.Error.WriteLine(line);
            Application.RaiseLog(text, stackTrace ?? "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => Write(logType, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception)
        {
            if (exception == null) { Write(LogType.Exception, "Null exception", null); return; }
            if (!unityLogger.logEnabled) return;
            Console.Error.WriteLine("[Exception] " + exception);
            Application.RaiseLog(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);
        public static void LogAssertion(object message, Object context) => Write(LogType.Assert, message, null);

        /// <summary>
        /// Always checked here. The engine's Debug.Assert calls are compiled only where
        /// UNITY_ASSERTIONS is defined, so release players skip them.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, Object context) => Assert(condition);
        public static void Assert(bool condition, object message, Object context) => Assert(condition, message);
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args), null); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public enum LogOption { None, NoStacktrace }

    // Kept in memory and written as JSON to <persistentDataPath>/PlayerPrefs.json on Save (and on Application.Quit).
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>())
                            _values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be read: " + e.Message); }
                return _values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (_values == null) return;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
        }
    }

    public static class Random
    {
        private static System.Random _rng = new System.Random();

        [Serializable]
        public struct State { public int seed; }

        /// <summary>
        /// Setting state does not change the generator here, and reading it gives only the last
        /// InitState seed. In the engine, state saves and restores the generator's full position in
        /// its sequence.
        /// </summary>
        public static State state { get; set; }
        public static void InitState(int seed) { _rng = new System.Random(seed); state = new State { seed = seed }; }
        public static float value => (float)_rng.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : _rng.Next(minInclusive, maxExclusive);
        public static Vector2 insideUnitCircle { get { var a = value * Mathf.PI * 2f; var r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
        public static Vector3 onUnitSphere { get { var z = Range(-1f, 1f); var a = value * Mathf.PI * 2f; var r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin = 0f, float saturationMax = 1f, float valueMin = 0f, float valueMax = 1f) =>
            Color.HSVToRGB(Range(hueMin, hueMax), Range(saturationMin, saturationMax), Range(valueMin, valueMax));
    }

    // Handed on to Newtonsoft.Json with Unity's rules: public fields and [SerializeField] private fields, no properties.
    public static class JsonUtility
    {
        private sealed class FieldsResolver : DefaultContractResolver
        {
            /// <summary>
            /// Field types need no [Serializable] here, unlike in the engine, where fields whose
            /// class is not serializable are skipped.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.Name.Contains("<")
                                    && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// Newtonsoft also reads dictionaries, top-level arrays and plain values, which the
        /// engine's JsonUtility does not support.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }

    // A prefab asked for (a GameObject or a component type, or any object under a Prefabs folder) is a placeholder
    // outside any scene (see Placeholder.cs); a text asset is read from <dataPath>/Resources; a ScriptableObject is
    // <dataPath>/Resources/<path>.json, its serialized fields (ReadAsset, which Addressables shares); other assets are
    // not there (null).
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> Loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var key = (path, systemTypeInstance);
            if (Loaded.TryGetValue(key, out var cached) && cached) return cached;
            var made = Make(path, systemTypeInstance);
            if (made != null) Loaded[key] = made;
            return made;
        }

        private static Object Make(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
                var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                if (type == typeof(TextAsset)) return null;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ReadAsset(path, type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)
                || type == typeof(Object) && path.Replace('\\', '/').Split('/').Contains("Prefabs"))
                return Placeholder.Prefab(path, type);
            return null;
        }

        /// <summary>A new instance of the type with the fields of <dataPath>/Resources/<path>.json, before its Awake and
        /// OnEnable, as the engine loads an asset; null when there is no such file.</summary>
        internal static ScriptableObject ReadAsset(string path, Type type)
        {
            var file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (type.IsAbstract || !File.Exists(file)) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            asset.name = Path.GetFileName(path);
            EngineLoop.SendMessage(asset, "Awake");
            EngineLoop.SendMessage(asset, "OnEnable");
            return asset;
        }

        /// <summary>
        /// Always empty here; the engine returns every matching asset under the path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static Object[] LoadAll(string path) => new Object[0];
        public static Object[] LoadAll(string path, Type systemTypeInstance) => new Object[0];

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // Loaded and completed before returning. In the engine the request finishes on a later
            // frame, so isDone starts false.
            var request = new ResourceRequest { Result = Load(path, type) };
            request.Complete();
            return request;
        }
    }
}
