/*
 * Each frame, this object takes only the follow point's local pitch, with yaw and roll set to
 * zero.
 */
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class CameraRotation : MonoBehaviour
    {
        [SerializeField]
        private Transform _followPoint;

        private void Update()
        {
            transform.localEulerAngles = new Vector3(_followPoint.localEulerAngles.x, 0, 0);
        }
    }
}
