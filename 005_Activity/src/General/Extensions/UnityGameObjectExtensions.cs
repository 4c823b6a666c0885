/*
 * GameObject helpers for getting or adding components, changing layers recursively, instantiating
 * prefabs as children, and null checks that respect Unity's destroyed-object comparison.
 */
using System;
using UnityEngine;

namespace General.Extensions
{
    public static class UnityGameObjectExtensions
    {
        /// <summary>
        /// Returns existing Component if exists, else adds and returns a new one
        /// </summary>
        public static T AddComponent<T>(this GameObject obj, bool addIfMissing) where T : Component
        {
            var comp = obj.GetComponent<T>();
            // With addIfMissing false, this is plain GetComponent and returns null when the
            // component is absent.
            if (addIfMissing && comp == null)
            {
                comp = obj.AddComponent<T>();
            }
            return comp;
        }

        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                // Recurses depth-first through every descendant, including inactive ones, since
                // Transform enumeration lists all direct children.
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        [Flags]
        public enum ChildPrefabMode
        {
            None = 0,
            UseLocalPosition = 1 << 0,
            UseLocalRotation = 1 << 1,
            UseLocalScale = 1 << 2
        }
        
        public static GameObject InstantiateChildPrefab(this GameObject parent, GameObject prefab, ChildPrefabMode mode = ChildPrefabMode.UseLocalPosition)
        {
            // The clone starts at the prefab's world pose, and setting parent keeps that pose. The
            // flagged local values then overwrite it, so any unflagged channel keeps the local
            // value derived from the world pose.
            GameObject instance = UnityEngine.Object.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
            instance.transform.parent = parent.transform;
            if (mode.HasFlag(ChildPrefabMode.UseLocalPosition))
            {
                instance.transform.localPosition = prefab.transform.localPosition;
            }
            if (mode.HasFlag(ChildPrefabMode.UseLocalRotation))
            {
                instance.transform.localRotation = prefab.transform.localRotation;
            }
            if (mode.HasFlag(ChildPrefabMode.UseLocalScale))
            {
                instance.transform.localScale = prefab.transform.localScale;
            }
            return instance;
        }
        
        public static T InstantiateChildPrefab<T>(this GameObject parent, T prefab, ChildPrefabMode mode = ChildPrefabMode.UseLocalPosition) where T : MonoBehaviour
        {
            GameObject result = parent.InstantiateChildPrefab(prefab.gameObject, mode);
            return result.GetComponent<T>();
        }
        
        // https://answers.unity.com/questions/1826468/destroygameobject-returns-null-but-its-not-really.html
        public static bool IsDestroyedOrNull(this GameObject gameObject)
        {
            // Unity's overloaded == reports true both for destroyed objects and for real null
            // references.
            return gameObject == null;
        }
        
        public static bool IsDestroyedOrNull(this MonoBehaviour mb)
        {
            // A destroyed component already compares equal to null; the GameObject check
            // additionally catches a live reference whose object is gone.
            return mb == null || mb.gameObject.IsDestroyedOrNull();
        }
    }
}
