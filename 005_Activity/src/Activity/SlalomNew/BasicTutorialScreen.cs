/*
 * Shows a tutorial panel at startup and animates it between a full layout and a small layout,
 * moving the game camera's viewport with it. Awake records the raw image's starting x anchor as
 * the full-layout value and sets the camera to the full-layout x. SetTutorialFull then tweens four
 * things together over one second: the panel's scale, the panel's position, the raw image's x
 * anchor and the camera rect.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.SlalomNew
{
    public class BasicTutorialScreen : MonoBehaviour
    {
        [SerializeField] private Canvas _tutorialCanvas;
        [SerializeField] private RectTransform _myRect;
        [SerializeField] private RectTransform _smallTarget;
        [SerializeField] private RectTransform _rawImageTransform;
        [SerializeField] private float _smallRawImageAnchorPoint;

        [SerializeField] private Camera _gameCamera;
        [SerializeField] private float _fullTutorialCameraX = .3333f;
        [SerializeField] private float _smallTutorialCameraX = .145f;

        private bool _isFull = true;
        private float _fullRawImageAnchorPoint;
        private const float TransitionTime = 1f;

        private void Awake()
        {
            _tutorialCanvas.enabled = true;
            // This is read before any tween runs, so it is the anchor x that SetTutorialFull
            // returns to.
            _fullRawImageAnchorPoint = _rawImageTransform.anchoredPosition.x;
            _gameCamera.rect = new Rect(_fullTutorialCameraX, 0, 1, 1);
        }

        public void SetTutorialFull(bool isFull)
        {
            if (isFull == _isFull)
            {
                return;
            }

            _isFull = isFull;
            // Running tweens are killed first so that a half-finished transition does not fight
            // the new one when the layout is toggled mid-animation.
            _myRect.DOKill();
            _rawImageTransform.DOKill();

            // In full layout the panel goes back to anchor zero and unit scale. In small layout it
            // copies _smallTarget's anchored position and scale.
            var goalAnchorPosition = isFull ? Vector2.zero : _smallTarget.anchoredPosition;
            var goalScale = isFull ? Vector3.one : _smallTarget.localScale;
            
            var goalRawImageAnchorPoint = isFull ? _fullRawImageAnchorPoint : _smallRawImageAnchorPoint;

            _myRect.DOScale(goalScale, TransitionTime);
            _myRect.DOAnchorPos(goalAnchorPosition, TransitionTime);
            _rawImageTransform.DOAnchorPos(new Vector2(goalRawImageAnchorPoint, 0), TransitionTime);

            _gameCamera.DOKill();
            // Only the viewport's x changes, for example 0.3333 for full and 0.145 for small. The
            // y, width and height stay at 0, 1 and 1.
            var goalRect = new Rect(isFull ? _fullTutorialCameraX : _smallTutorialCameraX, 0, 1, 1);
            _gameCamera.DORect(goalRect, TransitionTime);
        }
    }
}
