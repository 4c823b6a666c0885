/*
 * Bobs the object up and down by setting its local y to a sine of a counter that grows each frame.
 */
using UnityEngine;

namespace Zenvelin.ExcludeFromBuild.Examples
{
    public class EFBTranslator : MonoBehaviour
    {
        protected float v;

        void Update()
        {
            v += 0.02f;
            var p = transform.localPosition;
            // With amplitude 3, y runs from -3 to 3, and one full cycle takes about 314 frames (2π
            // / 0.02).
            p.y = Mathf.Sin(v) * 3f;
            transform.localPosition = p;
        }
    }
}
