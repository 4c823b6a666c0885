// Stand-in for Unity's UI event system package (UnityEngine.EventSystems), written from the callers in this
// repository: the current event system, the selected object, event data and the pointer handler interfaces.
// Nothing raycasts here (there is no screen), so pointer events reach a component only when code sends them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the engine messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;

        /// <summary>The enabled event system (the last one enabled), or null.</summary>
        public static EventSystem current
        {
            // Here the last system enabled is current, and setting adds even a system not yet
            // enabled; in Unity the first enabled stays current, and an unknown system logs an
            // error.
            get => _systems.Count > 0 ? _systems[_systems.Count - 1] : null;
            set
            {
                if (value == null) return;
                _systems.Remove(value);
                _systems.Add(value);
            }
        }

        public GameObject currentSelectedGameObject => _selected != null ? _selected : null;

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Moves the selection, telling the old object it was deselected and the new one it was selected.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected) return;
            _selecting = true;
            try
            {
                // Handlers on disabled components are called too, unlike Unity, which sends only
                // to active, enabled behaviours.
                if (_selected != null)
                    foreach (var handler in _selected.GetComponents<IDeselectHandler>())
                        handler.OnDeselect(pointer);
                _selected = selected;
                if (_selected != null)
                    foreach (var handler in _selected.GetComponents<ISelectHandler>())
                        handler.OnSelect(pointer);
            }
            finally
            {
                _selecting = false;
            }
        }

        /// <summary>There is no screen to cast into, so nothing is ever hit.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        public override string ToString() => "EventSystem, selected: " + currentSelectedGameObject;
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used => m_Used;
        public virtual void Reset() => m_Used = false;
        public virtual void Use() => m_Used = true;
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The argument is ignored, unlike Unity, which keeps it for the data's input module and
        /// selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public bool fullyExited { get; set; }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
}
