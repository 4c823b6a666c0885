/*
 * Tracks pointer down/up and enter/exit events to report whether the button is being held. It
 * counts as held only while the pointer is both pressed and over the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.General.Buttons
{
    [RequireComponent(typeof(EventTrigger))]
    public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
    {
        private bool _pointerDown;
        private bool _pointerOn;

        /// <summary>
        /// Releasing the pointer outside and coming back while it is down counts again, because the
        /// two flags update independently.
        /// </summary>
        public bool IsHeld => _pointerDown && _pointerOn;

        public void OnPointerDown(PointerEventData data)
        {
            _pointerDown = true;
        }
        
        public void OnPointerUp(PointerEventData data)
        {
            _pointerDown = false;
        }

        public void OnPointerExit(PointerEventData data)
        {
            _pointerOn = false;
        }

        public void OnPointerEnter(PointerEventData data)
        {
            _pointerOn = true;
        }

        /// <summary>
        /// Clears both flags before deactivating the object, because an inactive object receives no
        /// further pointer events to reset them.
        /// </summary>
        public void DisableButton()
        {
            _pointerOn = false;
            _pointerDown = false;
            gameObject.SetActive(false);
        }
    }
}
