/*
 * Pulses the object's scale back and forth between its starting scale and that scale plus
 * PulseScale.
 */
using UnityEngine;

public class PingPongPulse : MonoBehaviour
{
    [SerializeField] Vector3 PulseScale = Vector3.one;
    [SerializeField] float PulseRate = 1f;

    Vector3 startScale = Vector3.zero;

    private float startTime;

    private float currentTime => Time.time - startTime;

    void Awake()
    {
        startScale = this.transform.localScale;
    }

    void Start()
    {
        startTime = Time.time;
    }

    void Update()
    {
        // PingPong runs from 0 to 1 and back, so a PulseRate of 1 takes one second to grow and one
        // to shrink.
        this.transform.localScale = Vector3.Lerp(startScale, startScale + PulseScale, Mathf.PingPong(currentTime * PulseRate, 1));
    }
}
