/*
 * Runs in edit mode too. Whenever the parent transform changes, each child's local x scale becomes
 * 1 / child count, so four ledges get 0.25 each.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LedgeTiler : MonoBehaviour
{
    private void LateUpdate()
    {        
        if (transform.parent.hasChanged)
        {
            foreach (Transform ledge in transform)
            {
                var scaleNew = ledge.localScale;
                scaleNew.x = 1f / transform.childCount;
                ledge.localScale = scaleNew;
            }
        }
    }
}
