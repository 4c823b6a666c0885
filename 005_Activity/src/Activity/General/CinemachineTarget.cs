/*
 * Holds the transforms that virtual cameras use as Follow (Target) and LookAt (LookTarget).
 */
using UnityEngine;
using General;

namespace Activity.General
{
    public class CinemachineTarget : ValvotixMonoBehaviour
    {
        public Transform Target;
        public Transform LookTarget;
    }
}
