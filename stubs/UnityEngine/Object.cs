// Stand-in for the Unity engine's UnityEngine.Object and ScriptableObject: written from the callers in this
// repository, not the engine itself. Destroyed objects compare equal to null; Instantiate copies the object tree
// and the fields of its components; the Find* family searches the live objects of the loaded scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int _nextId;
        private readonly int _instanceId = System.Threading.Interlocked.Increment(ref _nextId);
        private string _name;
        internal bool _destroyed;

        public virtual string name
        {
            get => _name ?? string.Empty;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => _instanceId;

        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists._destroyed;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = ReferenceEquals(x, null) || x._destroyed;
            var yNull = ReferenceEquals(y, null) || y._destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // A non-GameObject original, such as a ScriptableObject, is a shallow member copy,
                // so its lists and object references stay shared with the original. Unity's
                // Instantiate copies its serialized data instead.
                var copy = (Object)original.MemberwiseClone();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var rootCopy = GameObject.CloneTree(sourceGo, map);
            rootCopy.name = sourceGo.name + "(Clone)";
            var t = rootCopy.transform;
            if (parent != null)
            {
                if (position.HasValue) { t.SetParent(parent, false); t.position = position.Value; t.rotation = rotation ?? Quaternion.identity; }
                else t.SetParent(parent, worldPositionStays);
            }
            else if (position.HasValue) { t.position = position.Value; t.rotation = rotation ?? Quaternion.identity; }
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) CopyFields(pair.Key, c, map);
            rootCopy.StartLife();
            return original is GameObject ? rootCopy : map[original];
        }

        // Fields of the stand-in's own components are all copied; a script's fields are copied as the engine
        // serializes them (public or [SerializeField], not [NonSerialized]). Lists, arrays and (in scripts)
        // [Serializable] classes are copied deeply, references to objects inside the cloned tree point at their
        // copies, events get a fresh instance (listeners added in code stay with the original), and the fields not
        // copied keep the values the new instance's initializers gave them.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            for (var type = from.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                var engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType ? !f.IsInitOnly : IsSerialized(f)) f.SetValue(to, DeepCopy(f.GetValue(from), map, 0));
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true));

        private static object DeepCopy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > 10) return value;
            var type = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Events.UnityEventBase) return Activator.CreateInstance(type); // listeners added in code are not copied
            if (value is string || type.IsPrimitive || type.IsEnum || value is Delegate) return value;
            if (value is Array a)
            {
                var arr = Array.CreateInstance(type.GetElementType(), a.Length);
                for (var i = 0; i < a.Length; i++) arr.SetValue(DeepCopy(a.GetValue(i), map, depth + 1), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(DeepCopy(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(Type.EmptyTypes) == null
                || type.Assembly == typeof(Object).Assembly)
                return value;
            var obj = Activator.CreateInstance(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(obj, DeepCopy(f.GetValue(value), map, depth + 1));
            return obj;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            // When t is 0 outside an EngineLoop frame, the object is destroyed at once. Unity
            // always defers Destroy until after the current Update loop.
            if (t > 0f || EngineLoop.InFrame) EngineLoop.DestroyLater(obj, t);
            else DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        /// <summary>
        /// allowDestroyingAssets is ignored. Unity refuses to destroy assets with DestroyImmediate
        /// unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform tr: Debug.LogError("Can't destroy Transform component of '" + tr.gameObject.name + "'."); break;
                case Component c: c.gameObject?.RemoveComponent(c); break;
                default: obj._destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object carries its whole root hierarchy into the persistent scene. Unity
            // only logs a warning and does nothing when DontDestroyOnLoad is given a non-root
            // GameObject.
            go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----
        private static IEnumerable<Object> Live(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go || go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
                foreach (var c in go.ComponentList.ToArray())
                    if (type.IsInstanceOfType(c) && c) yield return c;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)Live(typeof(T), false).FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Live(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => Live(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => Live(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Live(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Live(type, includeInactive).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object FindAnyObjectByType(Type type) => FindObjectOfType(type);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
        /// <summary>
        /// The sort mode is ignored, so results always come in GameObject.All order even when
        /// InstanceID sorting is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortBehavior) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortBehavior) where T : Object => FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortBehavior) => FindObjectsOfType(type);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortBehavior) => FindObjectsOfType(type, findObjectsInactive == FindObjectsInactive.Include);
    }

    // Assets made in code (configuration objects): CreateInstance makes one and runs its Awake/OnEnable.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.SendMessage(so, "Awake");
            EngineLoop.SendMessage(so, "OnEnable");
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            return type == null ? null : CreateInstance(type);
        }

        /// <summary>
        /// Does nothing in this stub. In the Unity editor this marks the object as changed so it
        /// gets saved.
        /// </summary>
        public void SetDirty() { }
    }

    internal sealed class ReferenceEqualityComparer : IEqualityComparer<Object>
    {
        public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
        public bool Equals(Object x, Object y) => ReferenceEquals(x, y);
        public int GetHashCode(Object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
}
