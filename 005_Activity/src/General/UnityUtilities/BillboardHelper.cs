/*
 * Each frame turns the object toward the main camera, using downward as up.
 */
using UnityEngine;

namespace General.UnityUtilities
{
    public class BillboardHelper : ValvotixMonoBehaviour
    {
        void Update()
        {
            transform.LookAt(Camera.main.transform.position, -Vector3.up);
        }
    }
}
