/*
 * Spins the object one degree per frame about its own up axis.
 */
using UnityEngine;

namespace Zenvelin.ExcludeFromBuild.Examples
{
    public class EFBRotator : MonoBehaviour
    {
        void Update()
        {
            transform.Rotate(Vector3.up, 1f);
        }
    }
}
