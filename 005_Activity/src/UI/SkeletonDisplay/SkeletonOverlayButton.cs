/*
 * A UI Button that requires SkeletonOverlayButtonParams on the same object; its click override
 * only forwards to the base Button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.SkeletonDisplay
{
    [RequireComponent(typeof(SkeletonOverlayButtonParams))]
    public class SkeletonOverlayButton : Button
    {
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
        }
    }
}
