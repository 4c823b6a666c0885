/*
 * A Button that animates its own scale and drop shadow every frame. It sets itself up lazily on
 * its first play-mode Update. When highlighted it eases toward base scale × HighlightScale and the
 * authored shadow colour. Otherwise it eases back to base scale and a clear shadow. The easing
 * uses unscaled time, so it keeps moving while timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assessment.FirstTimeAssessment
{
    [RequireComponent(typeof(MenuButtonComponents))]
    public class MenuButton : Button
    {
        private MenuButtonComponents _components;
        private RectTransform _myRect;
        private Vector3 _baseScale;

        /// <summary>
        /// True only in the Highlighted state. While the button is pressed, the target drops back
        /// to base scale and a clear shadow.
        /// </summary>
        public bool IsMouseOver => currentSelectionState == SelectionState.Highlighted;
        public bool IsMouseDown => currentSelectionState == SelectionState.Pressed;
        public Color StartingNormalColor { get; private set; }
        public Color StartingHighlightedColor { get; private set; }

        /// <summary>
        /// The setter records the starting colours before the first change, so StartingNormalColor
        /// keeps the authored value rather than the new one.
        /// </summary>
        public Color NormalColor
        {
            get => colors.normalColor;
            set
            {
                InitializeStartingColors();
                ColorBlock t = colors;
                t.normalColor = value;
                colors = t;
            }
        }

        public Color HighlightedColor
        {
            get => colors.highlightedColor;
            set
            {
                InitializeStartingColors();
                ColorBlock t = colors;
                t.highlightedColor = value;
                colors = t;
            }
        }

        private bool _setUp;
        private bool _startingColorsInitialized;

        // Cached at SetUp() time from the authored shadow Image color.
        private Color _shadowColor;

        /// <summary>
        /// Used as the Lerp t per second. At 60 fps, t ≈ 5 × 0.0167 ≈ 0.083, so each frame closes
        /// about 8% of the remaining gap, an exponential approach. A frame of 0.2 s or longer gives
        /// t ≥ 1, which Lerp clamps, so the value snaps to its target.
        /// </summary>
        private const float ScaleSpeed = 5f;

        protected override void Awake()
        {
            base.Awake();
            InitializeStartingColors();
        }

        void Update()
        {
            // Outside play mode nothing is set up or animated. This keeps the base scale from
            // being captured from an edit-time scale.
            if (!Application.isPlaying)
            {
                return;
            }

            if (!_setUp)
            {
                SetUp();
            }

            // A non-interactable button eases back to base scale and a clear shadow, and its Image
            // tint is forced to white.
            if (!interactable)
            {
                SetVisualsForUninteractable();
                return;
            }

            SetVisualsInteractable();
        }

        /// <summary>
        /// The flag makes the first call win, whether it comes from Awake or from a colour setter.
        /// Later colour changes never overwrite the starting colours.
        /// </summary>
        private void InitializeStartingColors()
        {
            if (!_startingColorsInitialized)
            {
                StartingNormalColor = NormalColor;
                StartingHighlightedColor = HighlightedColor;
                _startingColorsInitialized = true;
            }
        }

        private void SetVisualsForUninteractable()
        {
            Vector3 targetScale = _baseScale;
            Color targetShadowColor = Color.clear;
            float deltaTime = Time.unscaledDeltaTime;

            _myRect.localScale = Vector3.Lerp(_myRect.localScale, targetScale, ScaleSpeed * deltaTime);
            if (_components.DropShadow != null)
            {
                _components.DropShadow.color = Color.Lerp(_components.DropShadow.color, targetShadowColor, ScaleSpeed * deltaTime);
            }

            // Set every frame only while non-interactable. The interactable path never touches the
            // Image colour, so it keeps whatever it was last set to.
            GetComponent<Image>().color = Color.white;
        }

        private void SetVisualsInteractable()
        {
            // Visualize state for next frame
            Vector3 targetScale = IsMouseOver
                ? _baseScale * _components.HighlightScale
                : _baseScale;
            Color targetShadowColor = IsMouseOver
                ? _shadowColor
                : Color.clear;
            float deltaTime = Time.unscaledDeltaTime;

            // Scale
            _myRect.localScale = Vector3.Lerp(_myRect.localScale, targetScale, ScaleSpeed * deltaTime);

            // Drop shadow
            if (_components.DropShadow != null)
            {
                _components.DropShadow.color = Color.Lerp(_components.DropShadow.color, targetShadowColor, ScaleSpeed * deltaTime);
            }
        }

        /// <summary>
        /// The base scale is whatever localScale is at the first play-mode Update. The authored
        /// shadow colour is cached as the highlight target, then the shadow is cleared and the
        /// scale snapped to base. The _setUp flag ensures the click listener is added only once.
        /// </summary>
        private void SetUp()
        {
            _components = GetComponent<MenuButtonComponents>();
            _myRect = GetComponent<RectTransform>();
            _baseScale = _myRect.localScale;
            if (_components.DropShadow != null)
            {
                _shadowColor = _components.DropShadow.color;
            }

            ResetMenuButton();
            if (_components.ResetSizeOnClick)
            {
                onClick.AddListener(ResetMenuButton);
            }

            _setUp = true;
        }

        /// <summary>
        /// Snaps with no easing. After a click the highlight scale drops instantly, and if the
        /// pointer is still over the button the next frames ease it back up.
        /// </summary>
        private void ResetMenuButton()
        {
            if (_components.DropShadow != null)
            {
                _components.DropShadow.color = Color.clear;
            }

            _myRect.localScale = _baseScale;
        }
    }
}
