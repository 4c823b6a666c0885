/*
 * Lets callers reach pools through the prefab itself: pools are looked up in
 * ObjectPool.AllObjectPools by the prefab's name and created on a new root GameObject when
 * missing, then objects are taken from or returned to them.
 */
using UnityEngine;

/// <summary>
/// PooledObject extensions, allow you to easily find pooled objects without keeping a reference to the pool
/// </summary>
public static class ObjectPoolGOExtensions
{
    public static ObjectPool GetPool(this GameObject gObj, int StartCount = 10)
    {
        // The key is the name, so two different prefabs with the same name share one pool.
        if (ObjectPool.AllObjectPools.ContainsKey(gObj.name))
            return ObjectPool.AllObjectPools[gObj.name];

        GameObject newPooler = new GameObject(gObj.name + " POOL");
        ObjectPool newPool = newPooler.AddComponent<ObjectPool>();
        newPool.ObjectPrefab = gObj;
        newPool.PoolSize = StartCount;
        newPool.Initialize();
        return newPool;
    }

    public static PooledObject GetPooledObject(this GameObject gObj, bool Inactive = false)
    {
        if (ObjectPool.AllObjectPools.ContainsKey(gObj.name))
            return ObjectPool.AllObjectPools[gObj.name].GetPooledObject(Inactive);

        // Unlike GetPool, the size here is left at the component's default PoolSize.
        GameObject newPooler = new GameObject(gObj.name + " POOL");
        ObjectPool newPool = newPooler.AddComponent<ObjectPool>();
        newPool.ObjectPrefab = gObj;
        newPool.Initialize();
        return newPool.GetPooledObject(Inactive);
    }

    public static PooledObject InstantiatePooled(this GameObject gObj, Vector3 pos, Quaternion rotation,
        bool inactive = false)
    {
        var pooledObject = gObj.GetPooledObject(inactive);
        // Position and rotation are set after the object is fetched, so it is already active when
        // moved unless inactive is true.
        Transform t = pooledObject.transform;
        t.position = pos;
        t.rotation = rotation;
        return pooledObject;
    }

    public static void DestroyPooled(this GameObject gObj)
    {
        // Throws if the object carries no PooledObject component.
        gObj.GetComponent<PooledObject>().ReturnToPool();
    }

    public static void DestroyPooledChildren(this GameObject gObj)
    {
        foreach (PooledObject obj in gObj.GetComponentsInChildren<PooledObject>())
            obj.ReturnToPool();
    }

    public static void DestroyPooled(this PooledObject gObj)
    {
        gObj.ReturnToPool();
    }
}
