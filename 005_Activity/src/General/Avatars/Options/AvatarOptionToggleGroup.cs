using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace General.Avatars.Options
{
    /// <summary>
    /// ToggleGroup for a given namespace of avatar options, with a list of references to sibling action components.
    /// </summary>
    public class AvatarOptionToggleGroup : MonoBehaviour
    {
        /// <summary>
        /// A built-in ToggleGroup component for avatar options (body type toggles or skin tone toggles)
        /// </summary>
        [SerializeField] private ToggleGroup _toggleGroup;
        
        /// <summary>
        /// A list of components within the ToggleGroup, for referencing the sibling components
        /// </summary>
        [SerializeField] private List<AvatarOptionToggle> _optionToggles;

        /// <summary>
        /// Reference to the prefab to instantiate when CreateToggle is called.
        /// </summary>
        [SerializeField] private AvatarOptionToggle _optionTogglePrefab;

        /// <summary>
        /// Includes toggles assigned in the inspector as well as those created at runtime.
        /// </summary>
        public IEnumerable<AvatarOptionToggle> OptionToggles => _optionToggles;

        /// <summary>
        /// Create option toggle from the configured prefab
        /// </summary>
        /// <param name="onValueChanged">Hook to the created toggle's On Value Changed event</param>
        public AvatarOptionToggle CreateToggle(UnityAction<bool> onValueChanged = null)
        {
            var optionToggle = Instantiate(_optionTogglePrefab, transform);
            
            if (onValueChanged != null)
            {
                optionToggle.Toggle.onValueChanged.AddListener(onValueChanged); 
            }

            // Tracked so DeleteAllToggles and EnsureOneSelected can find it.
            _optionToggles.Add(optionToggle);

            // Both registering and setting group are needed so the group enforces one-on.
            _toggleGroup.RegisterToggle(optionToggle.Toggle);
            optionToggle.Toggle.group = _toggleGroup;
            
            return optionToggle;
        }

        public void DeleteAllToggles()
        {
            foreach (var toggle in _optionToggles)
            {
                // Skips entries that are already destroyed, such as inspector references whose
                // objects are gone.
                if (toggle == null) continue;
                
                _toggleGroup.UnregisterToggle(toggle.Toggle);
                toggle.Hide();
                Destroy(toggle.gameObject);
            }
            
            _optionToggles.Clear();
        }

        /// <summary>
        /// Ensures that one toggle is on, switching on the first toggle when none is selected
        /// </summary>
        public void EnsureOneSelected()
        {
            if (_optionToggles.Count == 0 || _optionToggles.Exists(t => t.Toggle.isOn))
            {
                return;
            }

            // Setting isOn fires the toggle's listener, which applies that option.
            _optionToggles[0].Toggle.isOn = true;
        }
    }
}
