/*
 * Shows or hides the whole panel through its canvas group, switching alpha, interactivity and
 * raycast blocking together so that a hidden panel can't take clicks.
 */
using Activity;
using UnityEngine;

namespace UI.SkeletonDisplay
{
    public class MoveNetUI : ActivityUIComponent
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        public void SetVisible(bool visible)
        {
            _canvasGroup.alpha = visible ? 1 : 0;
            _canvasGroup.interactable = visible;
            _canvasGroup.blocksRaycasts = visible;
        }
    }
}
