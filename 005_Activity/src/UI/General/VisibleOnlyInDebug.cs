/*
 * Shows or hides its GameObject to follow one of three debug flags on the global DebugHelper,
 * chosen by Mode. Start fetches the helper and subscribes. SetMode unsubscribes from the old
 * flag's event, switches the mode, subscribes to the new event and applies the current value
 * straight away. Before Start runs, SetMode only stores the mode. The handler deactivates the
 * object but leaves it subscribed, so a later flag change can show it again.
 */
using System;
using General;
using GlobalBehaviours.Debugging;
using UnityEngine;
using Globals = General.Globals;

namespace UI.General
{
    public class VisibleOnlyInDebug : MonoBehaviour
    {
        public enum Mode
        {
            InfoMode,
            BrowserSensorDebugVisible,
            DebugVisible
        }
        
        [SerializeField] private Mode _mode;

        /// <summary>
        /// Null until Start; SetMode uses this to tell whether it may subscribe yet.
        /// </summary>
        private DebugHelper DebugHelper { get; set; }

        private void Start()
        {
            DebugHelper = GlobalBehaviours.GlobalBehaviour.Instance.DebugHelper;
            SetMode(_mode);
        }

        private void OnDestroy()
        {
            Uninitialize();
        }

        public void SetMode(Mode mode)
        {
            if (DebugHelper == null)
            {
                _mode = mode;
                return;
            }
            
            // Unsubscribes under the old mode before changing it; otherwise the old event would
            // keep the handler. This also stops a repeated SetMode with the same mode from
            // subscribing twice.
            Uninitialize();
            _mode = mode;
            Initialize();
        }
        
        void Initialize()
        {
            bool isDebugVisible;
            switch(_mode)
            {
                case Mode.InfoMode:
                    DebugHelper.OnEnableInfoModeChanged += OnDebugChanged;
                    isDebugVisible = DebugHelper.EnableInfoMode;
                    break;
                case Mode.BrowserSensorDebugVisible:
                    DebugHelper.OnMoveNetDebugVisibleChanged += OnDebugChanged;
                    isDebugVisible = DebugHelper.MoveNetDebugVisible;
                    break;
                case Mode.DebugVisible:
                    DebugHelper.OnDebugVisibleChanged += OnDebugChanged;
                    isDebugVisible = DebugHelper.DebugVisible;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Applies the current flag at once instead of waiting for the next change event.
            OnDebugChanged(isDebugVisible);
        }

        void Uninitialize()
        {
            // Skips unsubscribing when no global instance exists or Start never ran; if Start
            // never ran, nothing was subscribed.
            if (Globals.Singleton<GlobalBehaviours.GlobalBehaviour>.Instance != null && DebugHelper != null)
            {
                switch(_mode)
                {
                    case Mode.InfoMode:
                        DebugHelper.OnEnableInfoModeChanged -= OnDebugChanged;
                        break;
                    case Mode.BrowserSensorDebugVisible:
                        DebugHelper.OnMoveNetDebugVisibleChanged -= OnDebugChanged;
                        break;
                    case Mode.DebugVisible:
                        DebugHelper.OnDebugVisibleChanged -= OnDebugChanged;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnDebugChanged(bool isDebugEnabled)
        {
            gameObject.SetActive(isDebugEnabled);
        }
    }
}
