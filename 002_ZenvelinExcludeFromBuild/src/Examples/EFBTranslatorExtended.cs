/*
 * Same bobbing on the inherited counter, but three times faster and with amplitude 1, so y spans
 * -1 to 1 every ~105 frames.
 */
using UnityEngine;

namespace Zenvelin.ExcludeFromBuild.Examples
{
    public class EFBTranslatorExtended : EFBTranslator
    {
        void Update()
        {
            v += 0.06f;
            var p = transform.localPosition;
            p.y = Mathf.Sin(v) * 1f;
            transform.localPosition = p;
        }
    }
}
