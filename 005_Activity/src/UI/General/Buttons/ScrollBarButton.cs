/*
 * A Button that moves a Scrollbar while it is pressed, or while its matching arrow or page key is
 * held. It reads the scrollbar, direction and speed from a ScrollBarButtonComponents on the same
 * object. The change per frame is frame-rate independent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Buttons
{
    [RequireComponent(typeof(ScrollBarButtonComponents))]
    public class ScrollBarButton : Button
    {
        private Scrollbar Scrollbar => _components.Scrollbar;
        private ScrollDirection ButtonDirection => _components.Direction;

        private ScrollBarButtonComponents _components;
        
        public void Update()
        {
            // Fetched lazily on the first Update rather than in Awake.
            if (_components == null)
            {
                _components = GetComponent<ScrollBarButtonComponents>();
            }
            
            if (IsPressed())
            {
                WhilePressed();
            }

            // Keyboard input is checked every frame whether or not this button is pressed or
            // selected. If both happen in the same frame, the value moves twice.
            UpdateForKeyboardInput();
        }

        public void WhilePressed()
        {
            ChangeScrollbarValue(ButtonDirection);
        }

        private void UpdateForKeyboardInput()
        {
            // Each button handles only its own direction's keys, so an up button and a down button
            // are needed to cover all four keys.
            if (ButtonDirection == ScrollDirection.Up)
            {
                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.PageUp))
                {
                    ChangeScrollbarValue(ScrollDirection.Up);
                }
            }
            else
            {
                if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.PageDown))
                {
                    ChangeScrollbarValue(ScrollDirection.Down);
                }
            }
        }

        private void ChangeScrollbarValue(ScrollDirection direction)
        {
            var sign = (direction == ScrollDirection.Up) ? 1 : -1;
            // With ScrollAmount 2 and a frame of 0.016 s, the value changes by 0.032 per frame. Up
            // adds to the value and Down subtracts from it.
            Scrollbar.value += _components.ScrollAmount * Time.unscaledDeltaTime * sign;
        }
    }
}
