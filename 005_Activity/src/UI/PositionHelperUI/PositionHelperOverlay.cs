/*
 * Runs the position check as an overlay that callers start with Begin and stop with End, reporting
 * results through events. Begin resets state, builds either seated sit-to-stand logic or default
 * logic for the serialized stance, sizes the silhouette, wires the countdown handler and activates
 * the object. Update then polls the logic while the overlay is active and not finished, and starts
 * or stops the countdown on state changes. Audio cues from instruction changes and countdown
 * starts both require _countdownAllowed; HandleCountdownComplete sets Finished and raises
 * OnFinished.
 */
using System;
using General;
using UI.General;
using UI.PositionHelperUI.Conditions;
using UnityEngine;
using Globals = General.Globals;

namespace UI.PositionHelperUI
{
    public sealed class PositionHelperOverlay : MonoBehaviour
    {
        public enum LogicMode { DefaultStanding, SitToStandSeated }

        #region Inspector

        [SerializeField] private PositionHelperDisplay _display;
        [SerializeField] private CountdownTimerDisplay _countdownDisplay;
        [SerializeField] private PositionHelperAudioCues _audioCues;
        /// <summary>
        /// Used only by the default logic; seated mode always passes Sitting.
        /// </summary>
        [SerializeField] private Globals.SimpleStance _stance;

        #endregion

        private const int CountdownDuration = 3;

        private InPositionLogic _logic;
        private InPositionState _lastState = InPositionState.NoPlayer;
        private bool _active;
        private bool _countdownAllowed;
        private bool _cuesSuppressed;

        public bool Finished { get; private set; }

        public event Action OnFinished;
        public event Action OnEnteredPosition;

        public void Begin(bool allowCountdown = true)
        {
            Begin(LogicMode.DefaultStanding, allowCountdown);
        }

        public void Begin(LogicMode mode, bool allowCountdown)
        {
            Finished = false;
            _lastState = InPositionState.NoPlayer;
            _countdownAllowed = allowCountdown;
            _cuesSuppressed = false;

            // A fresh logic object is made on each Begin, and the handler below is attached to
            // that new object.
            _logic = mode switch
            {
                LogicMode.SitToStandSeated => new SitToStandInPositionLogic(Globals.SimpleStance.Sitting,
                    ApplicationValvotix.IsLaptop),
                _ => new DefaultInPositionLogic(_stance, ApplicationValvotix.IsLaptop)
            };

            _logic.InstructionStateChangedEvent += OnInstructionChanged;

            if (_display != null)
            {
                _display.ScaleSilhouetteForTargetPosition(_logic.WidthForSilhouette, _logic.HeadY_ForSilhouette);
            }

            if (_countdownDisplay != null)
            {
                // Removes before adding so that repeated Begin calls leave exactly one handler
                // attached.
                _countdownDisplay.OnCountdownComplete -= HandleCountdownComplete;
                _countdownDisplay.OnCountdownComplete += HandleCountdownComplete;
                _countdownDisplay.SetVisible(false, 0);
            }

            if (_display != null)
            {
                _display.ShowBanner(true);
            }

            // Activating the object is what lets Update start polling.
            gameObject.SetActive(true);
            _active = true;
        }

        public void AllowCountdown()
        {
            _countdownAllowed = true;
            // Resetting to NoPlayer makes the next Update treat an already optimal user as a
            // change, so the countdown starts without the user moving.
            _lastState = InPositionState.NoPlayer;
            if (_logic != null && !_cuesSuppressed)
            {
                _audioCues?.UpdateInstructions(_logic.Instruction);
            }
        }

        // Stops the position cues from playing. Pass false to re-enable.
        public void SuppressCues(bool suppress)
        {
            _cuesSuppressed = suppress;
            // Suppressing stops current playback and stops AllowCountdown from replaying the
            // current instruction.
            if (suppress)
            {
                _audioCues?.Stop();
                return;
            }

            // resuming: immediately fire whatever the current instruction is
            if (_countdownAllowed && _logic != null)
            {
                _audioCues?.UpdateInstructions(_logic.Instruction);
            }
        }

        private void OnInstructionChanged(Instruction instruction)
        {
            // Instruction changes are voiced only once the countdown is allowed.
            if (!_countdownAllowed) return;
            _audioCues?.UpdateInstructions(instruction);
        }

        // Mutes the align-with-shape cue for a window of time.
        public void MuteAlignCueFor(float seconds)
        {
            _audioCues?.MuteAlignCueFor(seconds);
        }

        public void End()
        {
            _active = false;
            _countdownAllowed = false;
            if (_countdownDisplay != null)
            {
                // Unhooked first, so a countdown that finishes after End cannot set Finished.
                _countdownDisplay.OnCountdownComplete -= HandleCountdownComplete;
                _countdownDisplay.StopCountdown();
            }
            _audioCues?.Stop();
            if (_display != null)
            {
                _display.ShowBanner(false);
            }
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // Unlike PositionHelper, a finished overlay stops polling entirely, so the display
            // holds its last state until Begin runs again.
            if (!_active || Finished || _logic == null) return;

            InPositionState state = _logic.DetermineIsInPosition();

            if (_display != null)
            {
                _display.UpdateInPosition(state);
                _display.SetInstruction(_logic.Instruction);
            }

            if (state == _lastState) return;
            // Recorded before the countdown display check, so state tracking continues even
            // without a countdown display.
            _lastState = state;

            bool inPosition = state == InPositionState.InPosition_Optimal ||
                              state == InPositionState.InPosition_OptimalButUnstable;
            if (_countdownDisplay == null) return;
            // Entering position while the countdown is not allowed calls StopCountdown, and
            // OnEnteredPosition is raised only together with a countdown start.
            if (inPosition && _countdownAllowed)
            {
                _countdownDisplay.StartCountdown(CountdownDuration);
                OnEnteredPosition?.Invoke();
            }
            else
            {
                _countdownDisplay.StopCountdown();
            }
        }

        private void HandleCountdownComplete()
        {
            Finished = true;
            if (_countdownDisplay != null)
            {
                _countdownDisplay.StopCountdown();
            }
            OnFinished?.Invoke();
        }
    }
}
