// Stand-in for the Unity engine's smaller namespaces (UnityEngine.Rendering and .Universal, Assertions, Scripting,
// Profiling, Device, Android, Diagnostics, CrashReportHandler, Windows, AI, Serialization): written from the callers in this
// repository. Assertions are real (a failed one logs and, as the engine does by default, throws AssertionException);
// crash reporting, profiling and navigation are members only (NavMeshAgent.Move moves its transform).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public readonly struct LocalKeyword
    {
        /// <summary>
        /// The shader argument is ignored and only the name is kept; Unity looks the keyword up in
        /// that shader.
        /// </summary>
        public LocalKeyword(Shader shader, string name) { this.name = name; }
        public string name { get; }
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        private static RenderPipelineAsset _default;
        public static RenderPipelineAsset defaultRenderPipeline
        {
            // When nothing has been set, a UniversalRenderPipelineAsset is created on first read
            // and kept. Unity returns null here when no render pipeline asset is assigned.
            get => _default ??= ScriptableObject.CreateInstance<Universal.UniversalRenderPipelineAsset>();
            set => _default = value;
        }
    }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
        public float shadowDistance { get; set; } = 50f;
    }

    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 pivot { get; set; }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        private static void Fail(string message, string userMessage)
        {
            var text = userMessage == null ? message : message + "\n" + userMessage;
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(text);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        /// <summary>
        /// These methods run in every build of this stub. Unity's Assert methods are conditional on
        /// UNITY_ASSERTIONS, so they are stripped from builds that do not define it.
        /// </summary>
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (IsNullLike(value)) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Same(expected, actual)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (Same(expected, actual)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message); }

        private static bool IsNullLike(object value) => value == null || (value is Object o && !o);
        private static bool Same<T>(T a, T b) => a is Object || b is Object ? (a as Object) == (b as Object) : EqualityComparer<T>.Default.Equals(a, b);
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// No samples are recorded in this stub, and enabled is only a stored flag.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
    }
}

namespace UnityEngine.Device
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => UnityEngine.SystemInfo.deviceUniqueIdentifier;
        public static string deviceModel => UnityEngine.SystemInfo.deviceModel;
    }
}

namespace UnityEngine.Android
{
    // Runtime permissions: none is granted here, and a request is not answered.
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        public const string Microphone = "android.permission.RECORD_AUDIO";
        public static bool HasUserAuthorizedPermission(string permission) => false;
        public static void RequestUserPermission(string permission) { }
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory { AccessViolation = 0, FatalError = 1, Abort = 2, PureVirtualFunction = 3, MonoAbort = 4 }

    // Forced crashes are not stood in for: ForceCrash logs what it was asked and returns.
    public static class Utils
    {
        public static void ForceCrash(ForcedCrashCategory crashCategory) => Debug.LogError("Utils.ForceCrash(" + crashCategory + ") is not carried out by the engine stand-in.");
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();
        /// <summary>
        /// The pair is only kept in this dictionary. Unity attaches user metadata to the crash
        /// reports it sends.
        /// </summary>
        public static void SetUserMetadata(string key, string value) { if (value == null) Metadata.Remove(key); else Metadata[key] = value; }
    }
}

namespace UnityEngine.Windows
{
    public static class CrashReporting
    {
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
        public int mask { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    // There is no baked navigation mesh: queries find nothing; sampling answers the point itself.
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Always gives a straight two-corner path marked PathComplete, whatever the areaMask.
        /// Unity returns false and an invalid path when no navigation mesh connects the points.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { path.corners = new[] { sourcePosition, targetPosition }; path.status = NavMeshPathStatus.PathComplete; return true; }
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask) { hit = default; return false; }
    }

    // Keeps its destination and settings; the transform moves only by Move, Warp or nextPosition (no path following).
    public sealed class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        private bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public Vector3 velocity { get; set; }
        public Vector3 nextPosition { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// This is the straight-line distance from the transform to the destination. Unity measures
        /// along the agent's path.
        /// </summary>
        public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : 0f;
        public Vector3 destination { get => _destination; set => SetDestination(value); }
        public NavMeshPath path { get; set; } = new NavMeshPath();

        /// <summary>
        /// Always accepts the target and moves nothing. speed, acceleration and isStopped are only
        /// stored, because no path is followed.
        /// </summary>
        public bool SetDestination(Vector3 target) { _destination = target; _hasPath = true; return true; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; _hasPath = false; return true; }
        public void Move(Vector3 offset) { if (updatePosition) transform.position += offset; }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
