/*
 * Pressing Backspace deactivates every active canvas found in the loaded scenes, except those
 * listed in the inspector, and then turns off the debug info mode.
 */
using System.Collections.Generic;
using GlobalBehaviours;
using General.Globals;
using UnityEngine;

namespace UI
{
    public class RemoveUI : MonoBehaviour
    {
        [SerializeField] private List<Canvas> _excludedCanvases = new List<Canvas>();

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                DisableCanvases();
            }
        }

        private void DisableCanvases()
        {
            var canvases = FindObjectsByType<Canvas>(FindObjectsSortMode.None);
            foreach (Canvas c in canvases)
            {
                if (!_excludedCanvases.Contains(c))
                {
                    c.gameObject.SetActive(false);
                }
            }

            // Turned off after the loop, so the info-mode flag also reads as off once the UI has
            // been hidden.
            GlobalBehaviour.Instance.DebugHelper.EnableInfoMode = false;
        }
    }
}
