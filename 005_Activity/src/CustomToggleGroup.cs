/*
 * Links an array of toggles so that changing one updates the others. In OneToggleToRuleThemAll
 * mode every other toggle copies the new value. In OneToggleDisablesOthers mode, turning one on
 * switches the rest off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomToggleGroup : MonoBehaviour
{
    [SerializeField] private Toggle[] _toggles;
    [SerializeField] private ToggleGroupFunction _toggleGroupFunction;

    public enum ToggleGroupFunction
    {
        OneToggleToRuleThemAll,
        OneToggleDisablesOthers
    }
    
    private void Awake()
    {
        foreach (var toggle in _toggles)
        {
            // Each listener captures its own toggle, so the handler knows which toggle raised the
            // change.
            toggle.onValueChanged.AddListener((state) => ToggleTriggered(state, toggle));
        }
    }
    
    private void ToggleTriggered(bool state, Toggle target)
    {
        foreach (var toggle in _toggles)
        {
            switch (_toggleGroupFunction)
            {
                case ToggleGroupFunction.OneToggleToRuleThemAll:
                    
                    // Assigning isOn fires the other toggles' listeners as well, but each nested
                    // call only sets values that are already in place.
                    if (toggle != target) toggle.isOn = state;
                    break;
                
                case ToggleGroupFunction.OneToggleDisablesOthers:

                    // Turning the target off leaves the others untouched, so every toggle in the
                    // group can end up off.
                    if (toggle != target && target.isOn) toggle.isOn = false;
                    break;

            }
        }
    }
}
