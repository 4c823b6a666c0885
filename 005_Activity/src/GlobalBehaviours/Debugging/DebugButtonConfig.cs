/*
 * Describes one debug-menu entry: a label that is either fixed or recomputed on each read, an
 * action run when the entry is pressed, and an optional value getter whose presence makes the
 * entry a toggle.
 */
using System;
using JetBrains.Annotations;

namespace GlobalBehaviours.Debugging
{
    public class DebugButtonConfig
    {
        public delegate bool GetValue();

        [CanBeNull] public Func<string> GetDynamicLabel { get; }
        [PublicAPI] public Action<bool> OnValueChange;
        private readonly string _staticLabel;
        private Action OnPressed { get; }
        public GetValue Value { get; }
        public bool IsToggle => Value != null;
        public bool HasDynamicLabel => GetDynamicLabel != null;
        /// <summary>
        /// Uses the dynamic label when one is set and it returns non-null, otherwise the static
        /// label; the dynamic constructor leaves the static label null.
        /// </summary>
        public string Label => GetDynamicLabel?.Invoke() ?? _staticLabel;

        // BUTTON ONLY CONSTRUCTOR - NON TOGGLE
        public DebugButtonConfig(string label, Action onClick, GetValue getValue = null)
        {
            _staticLabel = label;
            OnPressed = onClick;
            Value = getValue;
        }

        // BUTTON OR TOGGLE CONSTRUCTOR - NON DYNAMIC
        public DebugButtonConfig(string label, Action onClick, GetValue getValue, ref Action<bool> changeEvent)
        {
            _staticLabel = label;
            OnPressed = onClick;
            Value = getValue;
            // Subscribes a forwarder to the caller's event field through the ref, so later raises
            // of that event reach whatever is attached to OnValueChange at that time.
            changeEvent += value => { OnValueChange?.Invoke(value); };
        }

        // BUTTON ONLY CONSTRUCTOR - DYNAMIC
        public DebugButtonConfig(Func<string> getLabel, Action onClick)
        {
            GetDynamicLabel = getLabel;
            OnPressed = onClick;
        }

        public void OnButtonPressed(bool value)
        {
            OnPressed?.Invoke();
        }
    }
}
