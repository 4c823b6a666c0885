/*
 * Switches the shared cursor to its mouse-over state while the pointer is over this object, and
 * back to default on exit. A Button that is not interactable does not change the cursor. The
 * _isMouseOver flag lets OnDisable reset the cursor only when this component set it. In the
 * editor, Awake warns when a Selectable has a text child that takes raycasts, unless the warning
 * is turned off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.General
{
    /// <summary>
    ///     This class handles the cursor change when hovering over buttons and toggles.
    ///     The idea is to leave the default cursor in most other cases, so this component is applied only to buttons and
    ///     toggles.
    /// </summary>
    public class MouseOverCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private bool _ignoreRaycastWarnings;

        private bool _isMouseOver;

        private void Awake()
        {
            // The check runs only in the editor, so builds never pay for it.
            if (Application.isEditor)
                CheckForRaycastText();
        }

        private void CheckForRaycastText()
        {
            if (_ignoreRaycastWarnings) return;
            if (GetComponent<Selectable>() == null) return;
            TMPro.TMP_Text text = GetComponentInChildren<TMPro.TMP_Text>();
            if (text && text.raycastTarget)
                Debug.LogWarning($"Button or Toggle with name {name} with MouseOverCursor has a text child with raycastTarget enabled. This may cause the cursor to revert to a pointer when hovering the text. Check ignoreRaycastWarnings on this component to ignore this warning.", this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Button button = GetComponent<Button>();
            // Only a Button is checked for interactability; a Toggle changes the cursor even when
            // it is not interactable.
            if (button != null && !button.interactable) return;
            global::General.Globals.Singleton<CursorControl>.Instance.SetCursorState(CursorState.MouseOver);
            _isMouseOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            global::General.Globals.Singleton<CursorControl>.Instance.SetCursorState(CursorState.Default);
            _isMouseOver = false;
        }

        private void OnDisable()
        {
            // Disabling while hovered never gets a pointer-exit event, so the cursor is reset
            // here; ?. skips the call when no CursorControl instance exists.
            if (!_isMouseOver) return;
            global::General.Globals.Singleton<CursorControl>.Instance?.SetCursorState(CursorState.Default);
            _isMouseOver = false;
        }
    }
}
