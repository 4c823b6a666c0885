/*
 * Adds a smooth hover-enlarge effect to a Unity Button. Each frame, Update eases the
 * RectTransform's scale toward a target. The target is the base scale multiplied by the
 * HighlightScale from EnlargeOnHoverButtonParams while the button is highlighted, and the base
 * scale otherwise. When the button is not interactable, the target is always the base scale. A
 * click can snap the scale straight back to base.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Buttons
{
    [RequireComponent(typeof(EnlargeOnHoverButtonParams))]
    public class EnlargeOnHoverButton : Button
    {
        /// <summary>
        /// The lerp factor per frame is ScaleSpeed times deltaTime. At 60 fps that is about 0.083,
        /// so each frame closes roughly 8% of the remaining gap, which gives an exponential ease.
        /// </summary>
        private const float ScaleSpeed = 5f;

        private Vector3 _baseScale;
        private RectTransform _myRect;
        private EnlargeOnHoverButtonParams  _params;
        
        /// <summary>
        /// Only the Highlighted state enlarges the button; while it is Pressed, the target falls
        /// back to the base scale.
        /// </summary>
        private bool IsMouseOver => currentSelectionState == SelectionState.Highlighted;
        private bool IsMouseDown => currentSelectionState == SelectionState.Pressed;

        protected override void Awake()
        {
            base.Awake();
            
            _params = GetComponent<EnlargeOnHoverButtonParams>();
            _myRect = GetComponent<RectTransform>();
            
            // The base scale is captured once in Awake; later changes to localScale by other code
            // are pulled back toward this value.
            _baseScale = _myRect.localScale;

            onClick.AddListener(OnButtonClick);
        }

        private void Update()
        {
            if (!interactable)
            {
                SetVisualsForUninteractable();
                return;
            }
            
            SetVisualsInteractable();
        }

        private void OnButtonClick()
        {
            // Snaps the button to its base size instantly instead of easing.
            if (_params.ResetSizeOnClick)
            {
                _myRect.localScale = _baseScale;
            }
        }

        private void SetVisualsForUninteractable()
        {
            var targetScale = _baseScale;

            // Unscaled time keeps the animation running while the game is paused with timeScale 0.
            var deltaTime = Time.unscaledDeltaTime;
            _myRect.localScale = Vector3.Lerp(_myRect.localScale, targetScale, ScaleSpeed * deltaTime);
        }
        
        private void SetVisualsInteractable()
        {
            var targetScale = IsMouseOver ? _baseScale * _params.HighlightScale : _baseScale;
            
            var deltaTime = Time.unscaledDeltaTime;
            _myRect.localScale = Vector3.Lerp(_myRect.localScale, targetScale, ScaleSpeed * deltaTime);
        }
    }
}
