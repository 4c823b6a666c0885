/*
 * Shows a full-screen loading overlay with a spinning icon and an optional cancel button, pausing
 * through the inherited PauseController while it is visible. ShowLoading restores the blocking
 * background's alpha to the value captured in Awake, activates the background and display, and
 * pauses. HideLoading deactivates them and resumes. A cancel click is forwarded as the OnCancel
 * event.
 */
using General.Extensions;
using UI.Pause;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Loading
{
    public class LoadingOverlayController : PauseController
    {
        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private Image _loadingImage;

        [SerializeField]
        private Image _raycastBlockingBackground;

        [SerializeField]
        private GameObject _display;

        public const float IconRotationSpeed_degPerSec = -180f;

        public event System.Action OnCancel;

        protected override string SourceName => typeof(LoadingOverlayController).FullName;

        private float RaycastBlockingBackgroundInitialAlpha { get; set; }

        private float RaycastBlockingBackgroundAlpha
        {
            get => _raycastBlockingBackground.GetAlpha();
            set => _raycastBlockingBackground.SetAlpha(value);
        }

        protected override void Awake()
        {
            base.Awake();

            // The alpha is captured before anything is hidden, so that ShowLoading can restore it
            // every time.
            RaycastBlockingBackgroundInitialAlpha = RaycastBlockingBackgroundAlpha;

            SetChildGameObjectsActive(false);
            _cancelButton.gameObject.SetActive(false);

            _cancelButton.onClick.AddListener(HandleCancel);
        }

        /// <summary>
        /// Unscaled delta time keeps the icon turning at 180 degrees per second regardless of
        /// Time.timeScale.
        /// </summary>
        private void Update()
        {
            // spin the loading image
            _loadingImage.transform.Rotate(0f, 0f, Time.unscaledDeltaTime * IconRotationSpeed_degPerSec);
        }

        private void HandleCancel()
        {
            OnCancel?.Invoke();
        }

        public void ShowLoading(bool withCancelButton = false)
        {
            RaycastBlockingBackgroundAlpha = RaycastBlockingBackgroundInitialAlpha;
            SetChildGameObjectsActive(true);
            // This Pause is paired with the Resume call in HideLoading.
            Pause();

            _cancelButton.gameObject.SetActive(withCancelButton);
        }

        public void HideLoading()
        {
            SetChildGameObjectsActive(false);
            _cancelButton.gameObject.SetActive(false);
            Resume();
        }

        private void SetChildGameObjectsActive(bool active)
        {
            _raycastBlockingBackground.gameObject.SetActive(active);
            _display.gameObject.SetActive(active);
        }
    }
}
