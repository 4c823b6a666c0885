using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The span cycle under a Movement's numbers: today / this week / this month / this year /
    /// global, one toggle per span.
    ///
    /// The screen sets the span with <see cref="Show"/>; a span the reader picks is reported
    /// through <see cref="SpanChanged"/>.
    /// </summary>
    public class MovementSpanToggles : global::General.ValvotixMonoBehaviour
    {
        [Serializable]
        public class SpanToggle
        {
            [SerializeField] private MovementStatKind _span;
            [SerializeField] private Toggle _toggle;

            public MovementStatKind Span => _span;
            public Toggle Toggle => _toggle;
        }

        /// <summary>
        /// One entry per toggle. The order here is the order they are searched, not the order they
        /// are drawn in - each says which span it stands for.
        /// </summary>
        [Tooltip("One entry per toggle. The order here is the order they are searched, not the " +
            "order they are drawn in - each says which span it stands for.")]
        [SerializeField] private List<SpanToggle> _toggles = new List<SpanToggle>();

        /// <summary>The span that is currently showing.</summary>
        public MovementStatKind Span
        {
            get
            {
                foreach (SpanToggle option in _toggles)
                {
                    if (option?.Toggle != null && option.Toggle.isOn)
                        return option.Span;
                }

                // With no toggle on, or none set up, the span reads as Today.
                return MovementStatKind.Today;
            }
        }

        public void Show(MovementStatKind span)
        {
            // Setting isOn fires onValueChanged for each toggle; the flag keeps those calls from
            // raising SpanChanged for a span the screen set itself.
            _applying = true;
            foreach (SpanToggle option in _toggles)
            {
                if (option?.Toggle != null)
                    option.Toggle.isOn = option.Span == span;
            }
            _applying = false;
        }

        bool _applying;
        public event Action<MovementStatKind> SpanChanged;

        void Awake()
        {
            foreach (SpanToggle option in _toggles)
            {
                if (option?.Toggle != null)
                    option.Toggle.onValueChanged.AddListener(OnToggled);
            }
        }

        void OnDestroy()
        {
            foreach (SpanToggle option in _toggles)
            {
                if (option?.Toggle != null)
                    option.Toggle.onValueChanged.RemoveListener(OnToggled);
            }
        }

        void OnToggled(bool isOn)
        {
            // Only the toggle turning on reports, so a switch raises SpanChanged once, not once
            // more for the toggle turning off.
            if (isOn && !_applying)
                SpanChanged?.Invoke(Span);
        }
    }
}
