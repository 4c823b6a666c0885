using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    public static Dictionary<string, ObjectPool> AllObjectPools = new Dictionary<string, ObjectPool>();

    public GameObject ObjectPrefab;
    public int PoolSize = 10;
    public bool Grow = true;

    //List for all the objects we currently have
    public Stack<PooledObject> InactiveObjects;
    public Queue<PooledObject> ActiveObjects;
    public List<PooledObject> AllObjects;
    bool Initialized;


    void Awake()
    {
        // Pools made by the extensions are already initialized, so Awake only sets up pools placed
        // in a scene with a prefab assigned.
        if (!Initialized && ObjectPrefab != null)
        {
            if (AllObjectPools.ContainsKey(ObjectPrefab.name))
            {
                Debug.Log("OBJECT POOL FOR: " + ObjectPrefab.name + " ALREADY EXISTS! (failed to initialize)",
                    AllObjectPools[ObjectPrefab.name]);
                return;
            }

            Initialize();
        }
    }

    internal void Initialize()
    {
        // Add throws on a duplicate name, which is why Awake checks first.
        AllObjectPools.Add(ObjectPrefab.name, this);
        AllObjects = new List<PooledObject>(PoolSize);
        InactiveObjects = new Stack<PooledObject>(PoolSize);
        ActiveObjects = new Queue<PooledObject>(PoolSize);
        for (int i = 0; i < PoolSize; i++)
            InactiveObjects.Push(CreateNewObject());

        Initialized = true;
    }

    void OnDestroy()
    {
        // Only an initialized pool unregisters, so a rejected duplicate cannot remove the pool
        // that owns the name.
        if (Initialized) AllObjectPools.Remove(ObjectPrefab.name);
    }

    public PooledObject GetPooledObject(bool Inactive = false)
    {
        //check if the pool isnt empty
        if (InactiveObjects.Count <= 0)
        {
            if (Grow)
            {
                InactiveObjects.Push(CreateNewObject());
            }
            else //pool cannot grow, re-use an object
            {
                //If we dont have room in pool then grab an old one put it back & grab
                PooledObject aOldObj = ActiveObjects.Dequeue();
                // The oldest handed-out object is taken back, but it stays in the queue, so it can
                // appear there more than once.
                aOldObj.ReturnToPool();
            }
        }


        //returning one off the stack (item thats inactive)
        var plNewPooled = InactiveObjects.Pop();

        //puts it at the back of the queue to since its active
        ActiveObjects.Enqueue(plNewPooled);

        if (!Inactive) plNewPooled.gameObject.SetActive(true);

        // Reset hooks run on every hand-out, even when the object is left inactive.
        var resets = plNewPooled.gameObject.GetInterfacesInChildren<ResetOnCreate>();
        foreach (ResetOnCreate reset in resets) reset.CreateReset();

        return plNewPooled;
    }

    private PooledObject CreateNewObject()
    {
        //spawn it in as a child of this object so we don't pollute the scene
        //default position is this pool's GameObject which is the root of the pool
        var newObj = Instantiate(ObjectPrefab, transform);

        //the only reason we need this extra component is so we can find this pool from inside our spawned object
        var pPoolProp = newObj.AddComponent<PooledObject>();
        pPoolProp.ConnectedPool = this;

        AllObjects.Add(pPoolProp);

        newObj.SetActive(false);
        return pPoolProp;
    }

    public void ReturnObject(PooledObject pooledObject)
    {
        // Only the first ResetInterface on the root is called, and children are not searched.
        ResetInterface resetInterface = pooledObject.gameObject.GetInterface<ResetInterface>();
        if (resetInterface != null) resetInterface.Reset();

        // Objects are re-parented under the pool, so callers may reparent them while they are in
        // use.
        pooledObject.transform.SetParent(transform);
        pooledObject.gameObject.SetActive(false);
        // Returned objects are not removed from ActiveObjects, and returning twice pushes the same
        // object twice.
        InactiveObjects.Push(pooledObject);
    }
}
