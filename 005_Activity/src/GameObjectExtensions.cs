/*
 * Finds components on a GameObject, or on it and its children, that implement a given interface,
 * returning all matches or only the first. Each method throws if the type argument is not an
 * interface.
 */
using System;
using System.Linq;
using UnityEngine;

public static class GameObjectExtensions
{
    public static T[] GetInterfaces<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");
        var mObjs = gObj.GetComponents<MonoBehaviour>();
        // Only MonoBehaviours are searched; a component matches when the interface appears in its
        // type's full interface list, inherited ones included, and an empty array comes back when
        // none match.
        return mObjs.Where(a => a.GetType().GetInterfaces().Any(k => k == typeof(T))).Select(a => (T)(object)a)
            .ToArray();
    }

    public static T GetInterface<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");
        // Returns default, which is null for an interface, when nothing matches.
        return gObj.GetInterfaces<T>().FirstOrDefault();
    }

    public static T GetInterfaceInChildren<T>(this GameObject gObj)
    {
        if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");
        return gObj.GetInterfacesInChildren<T>().FirstOrDefault();
    }

    public static T[] GetInterfacesInChildren<T>(this GameObject gObj, bool includeInactive = false)
    {
        if (!typeof(T).IsInterface) throw new SystemException("Specified type is not an interface!");
        var mObjs = gObj.GetComponentsInChildren<MonoBehaviour>(includeInactive);
        return mObjs.Where(a => a.GetType().GetInterfaces().Any(k => k == typeof(T))).Select(a => (T)(object)a)
            .ToArray();
    }
}
