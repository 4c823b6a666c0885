// Stand-in for the Unity engine's GameObject, Component, Behaviour and MonoBehaviour: written from the callers in
// this repository, not the engine itself. Components are added, found and removed for real; active flags and the
// enabled flag drive the Awake/OnEnable/Start/OnDisable/OnDestroy messages, which EngineLoop sends by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        [ThreadStatic] internal static GameObject PendingOwner;
        // Set while Resources makes a prefab: such objects belong to no scene and get no messages until cloned.
        [ThreadStatic] internal static bool MakingAsset;

        internal readonly List<Component> ComponentList = new List<Component>();
        private bool _activeSelf = true;
        internal SceneData SceneData;
        internal bool IsAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            IsAsset = MakingAsset;
            if (!IsAsset) SceneData = SceneManager.ActiveSceneData;
            var rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            transform = (Transform)Attach(rect ? typeof(RectTransform) : typeof(Transform));
            All.Add(this);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any value is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => _activeSelf;
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed) return false;
                var p = transform.parent;
                return _activeSelf && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public Scene scene => new Scene(transform.root.gameObject.SceneData);

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.ChildList.ToArray())
                foreach (var go in child.gameObject.Tree())
                    yield return go;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            var was = activeInHierarchy;
            _activeSelf = value;
            var now = activeInHierarchy;
            if (was == now || IsAsset) return;
            if (now) StartLife();
            else
                foreach (var go in Tree().ToArray())
                    if (go._activeSelf || go == this)
                        foreach (var c in go.ComponentList.ToArray())
                            if (c is MonoBehaviour mb) mb.GoInactive();
        }

        // Sends Awake/OnEnable to the behaviours of this tree that are active now and have not had them yet.
        internal void StartLife()
        {
            if (IsAsset || !activeInHierarchy) return;
            var nodes = Tree().Where(g => g.activeInHierarchy).ToArray();
            foreach (var go in nodes)
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb && go.activeInHierarchy) mb.GoActive();
        }

        internal static void Adopt(Component c)
        {
            var go = new GameObject(c.GetType().Name);
            c._gameObject = go;
            go.ComponentList.Add(c);
        }

        // Called after a change of parent: sends the messages of the change of activeInHierarchy, if any.
        internal void HierarchyActiveChanged(bool was)
        {
            var now = activeInHierarchy;
            if (was == now || IsAsset || _destroyed) return;
            if (now) StartLife();
            else
                foreach (var go in Tree().ToArray())
                    foreach (var c in go.ComponentList.ToArray())
                        if (c is MonoBehaviour mb) mb.GoInactive();
        }

        internal void MoveToScene(SceneData scene)
        {
            if (transform.parent != null) return;
            SceneData = scene;
        }

        // ---- components ----
        private Component Attach(Type type)
        {
            var previous = PendingOwner;
            PendingOwner = this;
            try
            {
                var c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? (Component)Activator.CreateInstance(type, true)
                    : MakeWithoutConstructor(type);
                c._gameObject = this;
                ComponentList.Add(c);
                return c;
            }
            finally { PendingOwner = previous; }
        }

        // A script class with constructors that all take arguments: the engine calls none of them; the object is
        // made with its own fields unset, running the nearest base class's parameterless constructor.
        private static Component MakeWithoutConstructor(Type type)
        {
            var c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) { ctor.Invoke(c, null); break; }
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // A destroyed object gives null here, where Unity throws a MissingReferenceException.
            if (_destroyed) return null;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && t != componentType && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform)) return transform;
                return ReplaceTransform(componentType);
            }
            var c = Attach(componentType);
            if (c is MonoBehaviour mb && !IsAsset && activeInHierarchy) mb.GoActive();
            return c;
        }

        private Transform ReplaceTransform(Type type)
        {
            var old = transform;
            var created = (Transform)Attach(type);
            ComponentList.Remove(created);
            ComponentList[ComponentList.IndexOf(old)] = created;
            created.TakeOver(old);
            transform = created;
            old._destroyed = true;
            return created;
        }

        internal void RemoveComponent(Component c)
        {
            if (!ComponentList.Contains(c)) return;
            if (c is MonoBehaviour mb) mb.Die();
            ComponentList.Remove(c);
            c._destroyed = true;
        }

        internal void DestroyTree()
        {
            if (_destroyed) return;
            var nodes = Tree().ToArray();
            if (activeInHierarchy && !IsAsset)
                foreach (var go in nodes)
                    if (go.activeInHierarchy)
                        foreach (var c in go.ComponentList.ToArray())
                            if (c is MonoBehaviour mb) mb.GoInactive();
            foreach (var go in nodes)
                foreach (var c in go.ComponentList.ToArray())
                    if (c is MonoBehaviour mb) mb.Die();
            transform.DetachFromParent();
            foreach (var go in nodes)
            {
                foreach (var c in go.ComponentList) c._destroyed = true;
                go._destroyed = true;
                All.Remove(go);
            }
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            copy._activeSelf = source._activeSelf;
            map[source] = copy;
            var first = true;
            foreach (var c in source.ComponentList)
            {
                if (first) // the transform
                {
                    if (c.GetType() != copy.transform.GetType()) copy.ReplaceTransform(c.GetType());
                    copy.transform.CopyFrom((Transform)c);
                    map[c] = copy.transform;
                    first = false;
                    continue;
                }
                map[c] = copy.Attach(c.GetType());
            }
            foreach (var child in source.transform.ChildList)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c.GetType().Name == type && !c._destroyed);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => ComponentList.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(ComponentList.OfType<T>()); }
        public Component[] GetComponents(Type type) => ComponentList.Where(type.IsInstanceOfType).ToArray();

        // As the engine searches: the object asked is searched whether it is active or not (a copy of an inactive
        // template finds its label); below it, an object switched off (and all under it) only with includeInactive.
        private IEnumerable<GameObject> Down(bool includeInactive)
        {
            yield return this;
            foreach (var child in transform.ChildList.ToArray())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (var go in child.gameObject.Down(includeInactive))
                        yield return go;
        }

        private IEnumerable<GameObject> Up(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    yield return t.gameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            Down(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Down(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Down(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) =>
            Up(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Up(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive) => Up(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public bool CompareTag(string tag) => this.tag == tag;

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in ComponentList.ToArray())
                if (c is MonoBehaviour mb) received |= EngineLoop.SendMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            foreach (var go in Down(false).ToArray()) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var go in Up(false).ToArray()) go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- finding ----
        private static IEnumerable<GameObject> LiveObjects => All.Where(g => !g._destroyed && !g.IsAsset).ToArray();

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var root in LiveObjects.Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (parts.Length == 1) return root;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return LiveObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// An undefined tag finds nothing here, unlike Unity, which throws for a tag the tag
        /// manager does not define.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => LiveObjects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public Component()
        {
            _gameObject = GameObject.PendingOwner;
        }

        // A component made with `new` (outside AddComponent) gets a game object of its own on first use.
        public GameObject gameObject
        {
            get
            {
                // Unlike Unity, where a component made with new belongs to no game object.
                if (_gameObject == null && !_destroyed) GameObject.Adopt(this);
                return _gameObject;
            }
        }

        public Transform transform => gameObject?.transform;

        public override string name
        {
            get => _gameObject != null ? _gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public Component GetComponentInChildren(Type type, bool includeInactive) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type) => gameObject.GetComponentsInChildren(type);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public Component GetComponentInParent(Type type, bool includeInactive) => gameObject.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type type) => gameObject.GetComponentsInParent(type);
        public Component[] GetComponentsInParent(Type type, bool includeInactive) => gameObject.GetComponentsInParent(type, includeInactive);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName) => gameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => gameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, parameter, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) mb.EnabledChanged();
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Enabled, Started, Dead;

        internal void GoActive()
        {
            if (Dead) return;
            if (!Awoken)
            {
                Awoken = true;
                EngineLoop.Register(this);
                EngineLoop.SendMessage(this, "Awake");
                if (_destroyed || !gameObject.activeInHierarchy) return;
            }
            if (enabled && !Enabled)
            {
                Enabled = true;
                EngineLoop.SendMessage(this, "OnEnable");
            }
        }

        internal void GoInactive()
        {
            EngineLoop.StopCoroutines(this);
            if (!Enabled) return;
            Enabled = false;
            EngineLoop.SendMessage(this, "OnDisable");
        }

        internal void EnabledChanged()
        {
            if (!Awoken || Dead || _gameObject == null || !_gameObject.activeInHierarchy) return;
            if (enabled && !Enabled) { Enabled = true; EngineLoop.SendMessage(this, "OnEnable"); }
            else if (!enabled && Enabled) { Enabled = false; EngineLoop.SendMessage(this, "OnDisable"); }
        }

        internal void Die()
        {
            if (Dead) return;
            GoInactive();
            Dead = true;
            EngineLoop.CancelInvokes(this);
            if (Awoken) EngineLoop.SendMessage(this, "OnDestroy");
            EngineLoop.Unregister(this);
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.MethodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutine(this, methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

        // ---- invoke ----
        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvokes(this);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }
}
