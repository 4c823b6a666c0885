/*
 * Links a spawned object back to its pool so it can return itself.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public ObjectPool ConnectedPool;

    public void ReturnToPool()
    {
        ConnectedPool.ReturnObject(this);
    }
}
