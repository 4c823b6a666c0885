/*
 * On Start the panel deactivates itself unless the low range-of-motion debug flag is set, or if
 * the found activity controller has no RomManager. Otherwise it sets up the left and right
 * displays and adds VisibleOnlyInDebug.
 */
using General.Debugging;
using General.Globals;
using UI.General;
using UnityEngine;

namespace Activity.General.Rom
{
    public class RomDebugPanel : ActivityUIComponent
    {
        [SerializeField] private RomDebugDisplay _leftDisplay;
        [SerializeField] private RomDebugDisplay _rightDisplay;
        
        protected override void Start()
        {
            base.Start();

            if (!DebugUtils.LowRomEnabled)
            {
                gameObject.SetActive(false);
                return;
            }

            BaseActivityController activityController = FindAnyObjectByType<BaseActivityController>();
            // If no controller is found, the displays stay unset while the panel stays active.
            if (activityController != null)
            {
                RomManager romManager = activityController.RomManager;

                if (romManager == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                
                _leftDisplay.SetUp(Side.Left, romManager);
                _rightDisplay.SetUp(Side.Right, romManager);
            }

            gameObject.AddComponent<VisibleOnlyInDebug>();
        }
    }
}
