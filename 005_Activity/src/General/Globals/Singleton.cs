/*
 * Hands out one scene object per component type T through Instance, finding it or creating it on
 * first use. Static members are separate for each T, so each singleton type has its own cache,
 * lock and flags. The getter first checks the quitting flag, which OnDestroy or test teardown
 * raises: off the main thread or in play mode it returns null, and in edit mode it clears the flag
 * and the cache. Under the lock it then reuses the cache, adopts one existing object, or
 * instantiates a new one.
 */
using General.Attributes;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Assertions;

namespace General.Globals
{
    public class Singleton<T> : ValvotixMonoBehaviour where T : ValvotixMonoBehaviour
    {
        private static readonly object Lock = new();
        private static T _instance;
        /// <summary>
        /// While this is true in play mode, Instance returns null instead of creating a replacement
        /// object.
        /// </summary>
        public static bool ApplicationIsQuitting { get; private set; }
        /// <summary>
        /// Set in Awake, so it stays null until an instance of this type has woken, and until then
        /// the thread check fails.
        /// </summary>
        private static Thread MainUnityThread { get; set; }

        public static T Instance
        {
            get
            {
                if (ApplicationIsQuitting)
                {
                    if (!IsMainUnityThread())
                    {
                        Debug.LogFormat("[Singleton] Instance '{0}' already destroyed on application quit AND outside unity main thread. Returning null.",
                            typeof(T));
                        return null;
                    }

                    // In play mode the flag is final; only outside play mode does the getter go on
                    // to reset it.
                    if (Application.isPlaying)
                    {
                        Debug.LogFormat("[Singleton] Instance '{0}' already destroyed on application quit. Returning null.", typeof(T));
                        return null;
                    }

                    if (Application.isEditor == false)
                    {
                        Debug.LogError("Singleton editor-only code is being used in builds");
                    }

                    // Before resetting, asserts that no T objects are left in the scene.
                    Assert.IsTrue(FindObjectsByType(type: typeof(T), sortBehavior: FindObjectsSortMode.None).Length == 0);
                    Debug.LogWarningFormat("[Singleton] Instance '{0}' application is quitting but not playing... ", typeof(T));
                    ApplicationIsQuitting = false;

                    _instance = null;
                }

                lock (Lock)
                {
                    if (_instance == null)
                    {
                        var objects = FindObjectsByType(type: typeof(T), sortBehavior: FindObjectsSortMode.None);
                        switch (objects.Length)
                        {
                            case 0:
                                {
                                    Debug.LogFormat("[Singleton] Creating singleton: {0}", typeof(T));
                                    // Looks for a ResourceDetails attribute, inherited ones
                                    // included. With one, the named prefab is loaded and cloned;
                                    // without one, a bare GameObject gets a new T.
                                    var resourceDetails = typeof(T).GetCustomAttributes(inherit: true).OfType<ResourceDetails>().FirstOrDefault();
                                    if (resourceDetails is not null)
                                    {
                                        _instance = Instantiate(ResourceList.Load<T>(resourceDetails.PrefabToInstantiate));
                                    }
                                    else
                                    {
                                        _instance = new GameObject().AddComponent<T>();
                                    }

                                    // The Singleton tag must exist in the project's tag settings,
                                    // because Unity rejects undefined tags.
                                    _instance.gameObject.tag = "Singleton";
                                    _instance.gameObject.name = $@"(Singleton) {typeof(T).Name}";
                                    _instance.gameObject.transform.SetAsLastSibling();
                                    // DontDestroyOnLoad only works in play mode, so it is skipped
                                    // in edit mode.
                                    if (Application.isPlaying)
                                    {
                                        DontDestroyOnLoad(_instance.gameObject);
                                    }

                                    HasInstantiated = true;
                                    break;
                                }
                            case 1:
                                _instance = (T)objects[0];
                                if (HasInstantiated == false && Application.isPlaying)
                                {
                                    DontDestroyOnLoad(_instance);
                                    HasInstantiated = true;
                                }

                                Debug.LogFormat("[Singleton] {0}: Using instance already created: {1}", typeof(T), _instance.gameObject.name);
                                break;
                            // With several matches, the last entry of an unsorted array is used,
                            // so which object wins is not defined.
                            default:
                                Debug.LogErrorFormat("[Singleton] {0}: Something went really wrong - there should never be more than 1 singleton!", typeof(T));
                                _instance = (T)objects.Last();
                                break;
                        }
                    }

                    return _instance;
                }
            }
        }

        public static void OneTimeSetupForTest()
        {
            if (Application.isEditor == false)
            {
                Debug.LogError("Singleton editor-only code is being used in builds");
            }

            // Leaves the flag alone when an instance is already cached; otherwise it clears the
            // flag so the next Instance call can create one.
            if (_instance != null)
            {
                return;
            }

            ApplicationIsQuitting = false;
        }

        public static void OneTimeTeardownForTest()
        {
            if (Application.isEditor == false)
            {
                Debug.LogError("Singleton editor-only code is being used in builds");
            }

            if (_instance == null)
            {
                return;
            }

            Debug.LogFormat("[Singleton] Destroying singleton {0}", typeof(T));
            DestroyImmediate(_instance.gameObject);
            _instance = null;
            // Raising the flag after destruction makes later play-mode Instance calls return null;
            // in edit mode the getter clears it again.
            ApplicationIsQuitting = true;
        }

        public static bool HasInstantiated { get; set; }

        private static bool IsMainUnityThread()
        {
            return MainUnityThread is not null && MainUnityThread.Equals(Thread.CurrentThread);
        }

        protected override void Awake()
        {
            base.Awake();
            // Unity calls Awake on its main thread, and IsMainUnityThread compares against that
            // thread.
            MainUnityThread = Thread.CurrentThread;
        }

        protected virtual void OnDestroy()
        {
            Debug.LogFormat("[Singleton] Destroying singleton: {0}", typeof(T));
            // Any destruction of a singleton object, scene unload or quit included, raises the
            // flag; _instance itself is not cleared here.
            ApplicationIsQuitting = true;
        }
    }
}
