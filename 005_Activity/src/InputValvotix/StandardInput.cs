/*
 * Polls Unity's legacy Input each time its owner calls Update. Key activity fires on every frame a
 * key is held; mouse activity fires when the cursor moves or any key or mouse button goes down.
 */
using System;
using UnityEngine;

namespace InputValvotix
{
    public class StandardInput
    {
        Coroutine _inputWatch;

        Vector3 _lastMousePosition;
        public event Action OnKeyActivity = () => { };
        public event Action OnMouseActivity = () => { };

        public void Update()
        {
            if (Input.anyKey)
            {
                OnKeyActivity();
            }
            // Storing the position only when it changes means a stationary cursor stops raising
            // mouse activity after a single frame.
            if (Input.mousePosition != _lastMousePosition || Input.anyKeyDown)
            {
                _lastMousePosition = Input.mousePosition;
                OnMouseActivity();
            }
        }
    }
}
