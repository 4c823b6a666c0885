/*
 * Base for input components with an on-screen debug view. In OnGUI it calls the subclass's OnDebug
 * only when its own Debug field is on and the global debug helper reports debug as visible.
 */
using General;
using General.Globals;
using GlobalBehaviours;
using JetBrains.Annotations;
using UnityEngine;

namespace InputValvotix.UserInput
{
    public abstract class UserInput : ValvotixMonoBehaviour
    {
        [UsedImplicitly, Tooltip("Shows a debug screen overlay.\n(Must turn on visible debug)")]
        public bool Debug = true;
        
        private void OnGUI()
        {
            if (Debug && Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible)
            {
                OnDebug();
            }
        }
        
        protected abstract void OnDebug();
    }
}
