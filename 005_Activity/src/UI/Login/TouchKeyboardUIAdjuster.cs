/*
 * Slides three login panels upward while the on-screen touch keyboard is visible, and eases them
 * back to where they started once it hides. Start records each panel's anchored position as its
 * rest point. Every Update then moves each panel a fraction of the way toward either that rest
 * point or a raised target derived from it. On laptops nothing moves unless the inspector test
 * flag is set.
 */
using General;
using UnityEngine;

namespace UI.Login
{
    public class TouchKeyboardUIAdjuster : ValvotixMonoBehaviour
    {
        [SerializeField]
        private RectTransform _signUpPanel;
        [SerializeField]
        private RectTransform _loginPanel;
        [SerializeField]
        private RectTransform _nameRequestPanel;

        private Vector2 _signUpInitPos;
        private Vector2 _loginInitPos;
        private Vector2 _nameRequestInitPos;
        /// <summary>
        /// Targets are offsets from the rest positions captured in Start. For example, a sign-up
        /// panel resting at (0, -50) targets (0, 130).
        /// </summary>
        private Vector2 SignUpPosWithKeyboard => _signUpInitPos + new Vector2(0, 180f);
        private Vector2 LogInPosWithKeyboard => _loginInitPos + new Vector2(0, 180f);
        private Vector2 NameRequestPosWithKeyboard => _nameRequestInitPos + new Vector2(0, 222f);
        /// <summary>
        /// Multiplied by unscaled delta time to give each frame's lerp fraction, so Time.timeScale
        /// has no effect. At 60 fps that is about 0.167, so each frame closes roughly a sixth of
        /// the remaining gap. A frame longer than 0.1 s pushes the fraction past 1, which
        /// Vector2.Lerp clamps, so the panel snaps to the target.
        /// </summary>
        private const float LerpSpeedFactor = 10;

        /// <summary>
        /// When set, this forces the raised positions, even on laptops and with no keyboard shown.
        /// </summary>
        [SerializeField] private bool _testMove;
        protected override void Start()
        {
            base.Start();
            
            _signUpInitPos = _signUpPanel.anchoredPosition;
            _loginInitPos = _loginPanel.anchoredPosition;
            _nameRequestInitPos = _nameRequestPanel.anchoredPosition;
        }

        void Update()
        {
            // Laptops skip all movement, so panels stay wherever they are.
            if (ApplicationValvotix.IsLaptop && !_testMove) return;
            if (TouchScreenKeyboard.visible || _testMove)
            {
                _signUpPanel.anchoredPosition =
                    Vector2.Lerp(_signUpPanel.anchoredPosition, SignUpPosWithKeyboard, Time.unscaledDeltaTime * LerpSpeedFactor);
                _loginPanel.anchoredPosition =
                    Vector2.Lerp(_loginPanel.anchoredPosition, LogInPosWithKeyboard, Time.unscaledDeltaTime * LerpSpeedFactor);
                _nameRequestPanel.anchoredPosition =
                    Vector2.Lerp(_nameRequestPanel.anchoredPosition, NameRequestPosWithKeyboard, Time.unscaledDeltaTime * LerpSpeedFactor);
            }
            else
            {
                _signUpPanel.anchoredPosition =
                    Vector2.Lerp(_signUpPanel.anchoredPosition, _signUpInitPos, Time.unscaledDeltaTime * LerpSpeedFactor);
                _loginPanel.anchoredPosition =
                    Vector2.Lerp(_loginPanel.anchoredPosition, _loginInitPos, Time.unscaledDeltaTime * LerpSpeedFactor);
                _nameRequestPanel.anchoredPosition =
                    Vector2.Lerp(_nameRequestPanel.anchoredPosition, _nameRequestInitPos, Time.unscaledDeltaTime * LerpSpeedFactor);
            }
        }
    }
}
