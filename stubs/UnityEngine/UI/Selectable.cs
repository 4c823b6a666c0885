// Stand-in for Unity's UI package (UnityEngine.UI): Selectable and Button, written from the callers in this
// repository. Interactable, selection state (from the pointer and selection events it is sent) and click
// listeners are real; transition colours and sprites are kept as data and not drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    /// <summary>
    /// Holds no sprites in this stub, unlike Unity's, which carries highlighted, pressed, selected
    /// and disabled sprites.
    /// </summary>
    [Serializable]
    public struct SpriteState
    {
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private bool _interactable = true;
        private bool _pointerInside;
        private bool _pointerDown;
        private bool _hasSelection;

        public bool interactable
        {
            get => _interactable;
            // Only stores the flag in this stub; Unity also clears the EventSystem's selection
            // when it held this object and interactable turns false.
            set => _interactable = value;
        }

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }

        /// <summary>
        /// Reads only the flag here, unlike Unity, which also reports false when an enclosing
        /// CanvasGroup disallows interaction.
        /// </summary>
        public virtual bool IsInteractable() => _interactable;

        /// <summary>Whether the pointer is held down on this interactable, enabled selectable.</summary>
        protected bool IsPressed() => IsActive() && IsInteractable() && _pointerDown;

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (_pointerDown) return SelectionState.Pressed;
                if (_hasSelection) return SelectionState.Selected;
                if (_pointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void OnDisable()
        {
            _pointerInside = _pointerDown = _hasSelection = false;
            base.OnDisable();
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system == null) return;
            system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            _pointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            _pointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => _pointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => _pointerInside = false;
        public virtual void OnSelect(BaseEventData eventData) => _hasSelection = true;
        public virtual void OnDeselect(BaseEventData eventData) => _hasSelection = false;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            _onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }
}
