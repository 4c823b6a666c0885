/*
 * Implements IWindowManager with empty methods, so callers on platforms without window control
 * need no platform checks.
 */
using UnityEngine;

namespace GlobalBehaviours.WindowManager
{
    public class DoNothingWindowManager : MonoBehaviour, IWindowManager
    {
        public void BringToForeground() { }

        public void MinimizeWindow() { }

        public void ForceLandscape() { }
    }
}
