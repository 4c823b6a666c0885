using DG.Tweening;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;

namespace UI.Agenda.Loading
{
    /// <summary>
    /// Anchored position is set up so that it begins offscreen to the left
    /// and slides into place.
    /// </summary>
    public class LoadingMessage : ValvotixMonoBehaviour
    {
        [GetComponent] private RectTransform _rect;
        [GetComponent] private TextMeshProUGUI _messageText;
        
        private const float TransitionTime = 0.5f;
        private const float StartDelay = 0.1f;

        public void SetMessage(string message)
        {
            _messageText.text = message;
        }

        public void MoveToVisiblePosition()
        {
            // The layout starts off screen, so moving to zero slides the message into its resting
            // place after a 0.1 s delay.
            _rect
                .DOAnchorPos(Vector2.zero, TransitionTime)
                .SetEase(Ease.OutBounce)
                .SetUpdate(true)
                .SetDelay(StartDelay);
        }
    }
}
