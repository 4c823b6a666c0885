/*
 * An animated modal dialog. Open activates the object and fades in while sliding the content up to
 * its resting Y; Close fades out, slides the content down, and deactivates the object when the
 * fade completes. Close can be triggered by close buttons, a background click, or Escape.
 * CloseAndThen queues an action that runs after the fade-out finishes. All tweens run on unscaled
 * time, so the modal still animates while the game is paused.
 */
using DG.Tweening;
using General;
using General.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Modal
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Modal : ValvotixMonoBehaviour
    {
        [SerializeField] private bool _closeOnEscapeKey;
        [SerializeField] private bool _closeOnBackgroundClick = true;
        [SerializeField] private ModalBackground _modalBackground;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _secondaryCloseButton;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _content;

        [Tooltip("Anchored Y the content rests at when open. Leave 0 for content centered at its layout position; set to the content's authored anchoredPosition.y when it rests off-center.")]
        [SerializeField] private float _contentRestingY;

        private const float TransitionDuration = 0.2f;

        /// <summary>
        /// Holds at most one action; a second CloseAndThen call made before the fade ends replaces
        /// the first one.
        /// </summary>
        private System.Action _pendingReopen;

        private bool _isClosing;

        /// <summary>
        /// The slide offset is a quarter of the content height, taken downward. For example, with a
        /// height of 400 the content moves between 100 below its resting Y and the resting Y.
        /// </summary>
        private float DialogTransitionHeight => -_content.GetHeight() / 4f;

        public event System.Action OnOpen;
        public event System.Action OnClose;

        protected override void Awake()
        {
            base.Awake();
            if (_closeOnBackgroundClick && _modalBackground != null)
            {
                // Subscribed only when background closing is enabled at Awake; changing the flag
                // later has no effect.
                _modalBackground.OnClick += Close;
            }

            if (_closeButton != null)
            {
                _closeButton.onClick.AddListener(Close);
            }

            if (_secondaryCloseButton != null)
            {
                _secondaryCloseButton.onClick.AddListener(Close);
            }

            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }
        }

        protected virtual void Update()
        {
            if (_closeOnEscapeKey && Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        public void Open()
        {
            // The object stays active until its close fade ends, so Open is ignored while the
            // dialog is closing. CloseAndThen is the way to reopen after a close.
            if (gameObject.activeSelf)
            {
                return;
            }

            gameObject.SetActive(true);

            _canvasGroup.alpha = 0f;
            _canvasGroup.DOFade(1f, TransitionDuration).SetUpdate(true);
            if (_content)
            {
	            _content.SetLocalPositionY(_contentRestingY + DialogTransitionHeight);
	            _content.DOAnchorPosY(_contentRestingY, TransitionDuration).SetUpdate(true);
            }

            // OnOpen fires as the fade-in starts, not when it ends.
            OnOpen?.Invoke();
        }

        public void Close()
        {
            if (!gameObject.activeSelf || _isClosing)
            {
                return;
            }

			_isClosing = true;
			// The object deactivates only after the fade, so activeSelf stays true until then and
			// _isClosing keeps a second Close from starting another fade.
			_canvasGroup.DOFade(0f, TransitionDuration).SetUpdate(true).OnComplete(() =>
			{
				_isClosing = false;
				gameObject.SetActive(false);
				// The pending action is called after the object is deactivated, so it can call
				// Open again; _pendingReopen is cleared afterwards.
				_pendingReopen?.Invoke();
				_pendingReopen = null;
			});

			if (_content)
			{
				_content.DOAnchorPosY(_contentRestingY + DialogTransitionHeight, TransitionDuration).SetUpdate(true);
			}
			// OnClose fires as soon as closing starts, a full TransitionDuration before the object
			// deactivates.
			OnClose?.Invoke();
        }

		// Closes the dialog and then runs the given action once it has faded out.
		// If this dialog is already closed, the action runs straight away.
        public void CloseAndThen(System.Action onClosed)
        {
	        if (!gameObject.activeSelf)
	        {
		        onClosed?.Invoke();
		        return;
	        }

	        // If a close is already running, the Close call below returns early, but the running
	        // fade's completion callback still invokes this action.
	        _pendingReopen = onClosed;
	        Close();
        }

    }
}
