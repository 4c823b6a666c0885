/*
 * Fades a full-screen image to 80% opacity while the position helper is shown and back to clear
 * when it hides. It follows the helper owner's visibility-change event and subscribes in Awake and
 * unsubscribes in OnDestroy. The image also blocks clicks only while darkened.
 */
using DG.Tweening;
using General;
using General.Attributes;
using UI.SkeletonDisplay;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PositionHelperUI
{
    public class ScreenDarkener : ValvotixMonoBehaviour
    {
        /// <summary>
        /// If left unset in the inspector, it is looked up in Awake, including inactive objects.
        /// </summary>
        [SerializeField] private SkeletonOverlayPosHelperOwner _posHelperOwner;
        [GetComponent] private Image _blockerImage;

        protected override void Awake()
        {
            base.Awake();

            // Hides immediately with zero duration, so the screen starts clear before any event
            // arrives.
            SetVisible(false, 0);

            if (_posHelperOwner == null)
            {
                _posHelperOwner =
                    FindAnyObjectByType<SkeletonOverlayPosHelperOwner>(FindObjectsInactive.Include);
            }

            // Fades over 0.5 s as soon as the helper starts changing visibility, not when it
            // finishes.
            _posHelperOwner.OnPosHelperVisibleHasStartedChangingTo += FadeInOrOut;
        }

        private void OnDestroy()
        {
            _posHelperOwner.OnPosHelperVisibleHasStartedChangingTo -= FadeInOrOut;
        }

        private void FadeInOrOut(bool visible) => SetVisible(visible, 0.5f);

        private void SetVisible(bool visible, float duration)
        {
            // Intercepts pointer input only while darkened, so the screen behind stays clickable
            // when the image is clear.
            _blockerImage.raycastTarget = visible;
            const float TargetAlpha = 0.8f;
            // With SetUpdate(true), the DOTween fade runs on unscaled time, so it still plays
            // while the game's time scale is zero.
            _blockerImage.DOFade(visible ? TargetAlpha : 0, duration).SetUpdate(true);
        }
    }
}
