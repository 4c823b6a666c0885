// Stand-in for Unity's UI package (UnityEngine.UI): Toggle and ToggleGroup, written from the callers in this
// repository. isOn fires onValueChanged (SetIsOnWithoutNotify does not), and a group keeps at most one toggle
// on (exactly one when switching off is not allowed).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        private bool _isOn;
        private ToggleGroup _group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group == value) return;
                _group?.UnregisterToggle(this);
                _group = value;
                if (_group != null && IsActive())
                {
                    _group.RegisterToggle(this);
                    if (_isOn) _group.NotifyToggleOn(this);
                }
            }
        }

        private bool InLiveGroup => _group != null && _group.IsActive() && IsActive();

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value) return;
            // In a group that must keep one toggle on, the toggle that is on cannot be switched off itself.
            if (!value && InLiveGroup && !_group.allowSwitchOff && !_group.ActiveToggles().Any(t => t != this)) return;
            _isOn = value;
            if (value && InLiveGroup) _group.NotifyToggleOn(this, sendCallback);
            if (sendCallback) onValueChanged.Invoke(_isOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_group != null)
            {
                _group.RegisterToggle(this);
                if (_isOn && _group.IsActive()) _group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            _group?.UnregisterToggle(this);
            base.OnDisable();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class ToggleGroup : UIBehaviour
    {
        // The name is read by reflection in the callers (ToggleGroupExtensions.GetToggles).
        protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureValidState();
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        /// <summary>Switches every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (var other in m_Toggles.ToArray())
            {
                if (other == toggle || !other.isOn) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);

        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();

        /// <summary>Leaves one toggle on (the first) where more are, and turns the first on where none is and one must be.</summary>
        private void EnsureValidState()
        {
            if (!allowSwitchOff && !ActiveToggles().Any() && m_Toggles.Count > 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var on = ActiveToggles().ToList();
            if (on.Count > 1) NotifyToggleOn(on[0]);
        }
    }
}
