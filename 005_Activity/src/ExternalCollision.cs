/*
 * Forwards this object's collision and trigger callbacks to public delegates, passing its own
 * GameObject along so a listener on another object knows which body reported it.
 */
using System;
using UnityEngine;

public class ExternalCollision : MonoBehaviour
{
    /// <summary>
    /// The delegates start as empty lambdas so they can be invoked with no listeners; because they
    /// are plain fields, assigning with = replaces every earlier listener, while += adds one.
    /// </summary>
    public Action<Collision, GameObject> OnCollisionEnterEvent = (Collision c, GameObject g) => {};
    public Action<Collision, GameObject> OnCollisionExitEvent = (Collision c, GameObject g) => {};
    public Action<Collision, GameObject> OnCollisionStayEvent = (Collision c, GameObject g) => {};

    public Action<Collider, GameObject> OnTriggerEnterEvent = (Collider c, GameObject g) => {};
    public Action<Collider, GameObject> OnTriggerExitEvent = (Collider c, GameObject g) => {};
    public Action<Collider, GameObject> OnTriggerStayEvent = (Collider c, GameObject g) => {};

    private void OnCollisionEnter(Collision collision)
    {
        OnCollisionEnterEvent?.Invoke(collision, this.gameObject);
    }
    private void OnCollisionStay(Collision collision)
    {
        OnCollisionStayEvent?.Invoke(collision, this.gameObject);
    }
    private void OnCollisionExit(Collision collision)
    {
        OnCollisionExitEvent?.Invoke(collision, this.gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        OnTriggerEnterEvent?.Invoke(other, this.gameObject);
    }

    private void OnTriggerStay(Collider other)
    {
        OnTriggerStayEvent?.Invoke(other, this.gameObject);
    }
    private void OnTriggerExit(Collider other)
    {
        OnTriggerExitEvent?.Invoke(other, this.gameObject);
    }
}
