/*
 * Scrolls a ScrollRect from two hold buttons and can restore a saved normalized position. Each
 * Update adds velocity while exactly one button is held, and otherwise eases the velocity toward
 * zero. LateUpdate then applies any pending start position.
 */
using UI.General.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ActivitySelection.PlayScreen
{
    public class GameListScrollController : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private HoldButton _upButton;

        [SerializeField]
        private HoldButton _downButton;

        private int _pendingScrollFrames;

        /// <summary>
        /// -1 means no position is pending; it is read only while frames remain.
        /// </summary>
        private float _pendingScrollAmount = -1;
        
        private const float ScrollSpeed = 1200f;
        private const float DecelSpeed = 5f;

        public void SetStartingScrollAmount(float normalizedAmount)
        {
            _pendingScrollAmount = normalizedAmount;
            // The position is written on three consecutive LateUpdates, with velocity zeroed each
            // time, so the ScrollRect's own movement in those frames cannot override it.
            _pendingScrollFrames = 3;
        }
        

        private void Update()
        {
            UpdateScrolling();
        }
        

        private void LateUpdate()
        {
            if(_pendingScrollFrames <= 0)
                return;
            _pendingScrollFrames--;
            _scrollRect.verticalNormalizedPosition = _pendingScrollAmount;
            _scrollRect.velocity = Vector2.zero;
        }


        private void UpdateScrolling()
        {
            ScrollDirection currentDirection = ScrollDirection.None;
            if (_upButton.IsHeld && !_downButton.IsHeld)
            {
                currentDirection = ScrollDirection.Up;
            }
            else if (_downButton.IsHeld && !_upButton.IsHeld)
            {
                currentDirection = ScrollDirection.Down;
            }

            if (currentDirection == ScrollDirection.None)
            {
                // Decelerate scroll rect movement
                _scrollRect.velocity = Vector2.Lerp(_scrollRect.velocity, Vector2.zero, DecelSpeed * Time.unscaledDeltaTime);
                return;
            }

            // Down adds positive y velocity and up adds negative. At 60 fps each held frame
            // changes the velocity by 1200 / 60 = 20; holding both buttons counts as neither.
            float velocityChange = Time.unscaledDeltaTime * (currentDirection == ScrollDirection.Down ? 1 : -1) * ScrollSpeed;
            _scrollRect.velocity += new Vector2(0f, velocityChange);
        }

        private enum ScrollDirection
        {
            None,
            Up,
            Down
        }
    }
}
