/*
 * Each late frame, turns this object toward the main camera, upright.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void LateUpdate()
    {
        if (Camera.main != null) transform.LookAt(Camera.main.transform.position, Vector3.up);
    }
}
