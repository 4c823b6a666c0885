/*
 * Colours the position overlay and instruction banner by position state, places and sizes the
 * silhouette scrim, and pulses the instruction text while the user stays out of the optimal
 * position. UpdateInPosition is meant to run every frame. It picks one colour per state for both
 * overlay and banner, then advances a pulse timer that counts unscaled time spent out of position
 * and not pulsing. ScaleSilhouetteForTargetPosition turns the logic's normalized width and head
 * height into scrim scale and offset. Each referenced component is null-checked, so unassigned
 * references simply skip their part.
 */
using General;
using General.Attributes;
using UI.General;
using UI.PositionHelperUI.Conditions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PositionHelperUI
{
    public class PositionHelperDisplay : ValvotixMonoBehaviour
    {
        #region Cached References

        [SerializeField]
        private RectTransform _feedArea;
        
        [SerializeField]
        private PositionHelperInstructionDisplay _instructionBanner;
        
        [SerializeField]
        private Image _scrim;

        [SerializeField]
        private Image _posOverlay;

        [SerializeField]
        PulseEffect _instructionTextPulseEffect;
        
        #endregion
        
        #region Locals
        
        [SerializeField]
        private float _videoFeedHeight = ReferenceFeedHeight; // match jaltador video player resolution
        
        /// <summary>
        /// Margin added to the half-width before height scaling, so the scrim is a little larger
        /// than the target body.
        /// </summary>
        private const float BufferSize = 0.1f;
        private const float ReferenceFeedHeight = 810f;
        
        [SerializeField]
        private Color _inPosOptimalColor = Constants.ColourJaltadorGreen;
        
        [SerializeField]
        private Color _inPosPassableColor = Constants.ColourJaltadorYellow;
        
        [SerializeField]
        private Color _outOfPosColor = Constants.ColourJaltadorOrange;
        
        [SerializeField]
        private Color _noPlayerColor = Constants.ColourJaltadorOrange;
        #endregion

        #region Instruction text pulsing

        private const float TimeBetweenPulses = 5;
        private float _waitingToPulseTimer = 0;

        #endregion

        public void UpdateInPosition(InPositionState state)
        {
            Color posOverlayColor;
            Color bannerBackgroundColor;
            
            switch (state)
            {
                // Unstable and stable optimal states look identical; the distinction matters only
                // for pulsing.
                case InPositionState.InPosition_OptimalButUnstable:
                case InPositionState.InPosition_Optimal:
                    posOverlayColor = _inPosOptimalColor;
                    bannerBackgroundColor = _inPosOptimalColor;
                    break;
                
                case InPositionState.InPosition_Passable: 
                    posOverlayColor = _inPosPassableColor;
                    bannerBackgroundColor = _inPosPassableColor;
                    break;
                
                case InPositionState.OutOfPosition:
                    posOverlayColor = _outOfPosColor;
                    bannerBackgroundColor = _outOfPosColor;
                    break;
                
                case InPositionState.NoPlayer:
                    posOverlayColor = _noPlayerColor;
                    bannerBackgroundColor = _noPlayerColor;
                    break;
                
                // Any state not listed shows black.
                default:
                    posOverlayColor = Color.black;
                    bannerBackgroundColor = Color.black;
                    break;
            }

            if (_posOverlay != null)
            {
                _posOverlay.color = posOverlayColor;
            }

            if (_instructionBanner != null)
            {
                _instructionBanner.SetBannerColor(bannerBackgroundColor);
            }
            
            // Only InPosition_Optimal counts here, so OptimalButUnstable keeps the pulse timer
            // running even though it is coloured as optimal.
            bool inPosition = state == InPositionState.InPosition_Optimal;
            UpdateInstructionTextPulse(inPosition);
        }

        public void ScaleSilhouetteForTargetPosition(float playerWidthForSilhouette, float playerPosYForSilhouette)
        {
            if (_scrim == null)
            {
                return;
            }
            
            // Example: a 405-unit feed gives heightByReference 0.5. A width of 0.8 gives scale
            // (0.4 + 0.1) × 0.5 = 0.25, and a head Y of 0.5 gives localPosY 0.5 × 405 / 2 =
            // 101.25.
            float heightLocal = _feedArea != null ? _feedArea.rect.height : _videoFeedHeight;
            float heightByReference = (heightLocal / ReferenceFeedHeight);
            float scale = (playerWidthForSilhouette / 2f + BufferSize) * heightByReference;
            float localPosY = playerPosYForSilhouette * heightLocal / 2f;

            _scrim.transform.localScale = Vector3.one * scale;
            _scrim.rectTransform.anchoredPosition = new Vector2(0, localPosY);
        }

        public void ShowBanner(bool show)
        {
            if (_instructionBanner != null)
            {
                _instructionBanner.gameObject.SetActive(show);
            }
        }

        public void SetInstruction(Instruction instruction)
        {
            if (_instructionBanner != null)
            {
                _instructionBanner.SetTextForInstruction(instruction);
            }
        }

        private void UpdateInstructionTextPulse(bool inPosition)
        {
            // nothing to pulse
            if (_instructionTextPulseEffect == null)
            {
                return;
            }
            
            if (inPosition)
            {
                // the user has achieved the correct position, disable any pulsing and restore timer to wait for next pulse
                _waitingToPulseTimer = 0;

                // stop pulse if currently in pulse
                if (_instructionTextPulseEffect.IsPulsing)
                {
                    _instructionTextPulseEffect.StopPulsing();
                }
            }
            else
            {
                // the user is not in correct position, add time to the waiting for pulse timer and start pulsing after a certain amount of time
                if (!_instructionTextPulseEffect.IsPulsing)
                {
                    // Accumulates only while no pulse is running, using unscaled time so a paused
                    // game still counts.
                    _waitingToPulseTimer += Time.unscaledDeltaTime;

                    if (_waitingToPulseTimer > TimeBetweenPulses)
                    {
                        // The timer is not cleared here; once IsPulsing reports true, the next
                        // frame resets it through the else branch.
                        _instructionTextPulseEffect.StartPulsing(5, 1);
                    }
                }
                else
                {
                    // Held at zero during a pulse, so another full 5 seconds out of position must
                    // pass after it ends.
                    _waitingToPulseTimer = 0;
                }
            }


        }

    }
}
