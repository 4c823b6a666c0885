/*
 * Wires per-day plus and minus buttons to add or remove a fixed amount of play time in the debug
 * play history. Each button's position in its list is the day's offset from the start of the
 * current week.
 */
using System;
using System.Collections.Generic;
using General;
using TimeProvider = General.TimeProvider;
using General.Configuration;
using General.PlayHistory;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Debug switches for the Weekly Circle - the plus and minus above each day.
    /// </summary>
    public class WeeklyCircleDebugControls : MonoBehaviour
    {
        /// <summary>
        /// Each press adds or removes this many minutes.
        /// </summary>
        [Tooltip("How much one press is worth.")]
        [SerializeField] private int _stepMinutes = 5;
        [Tooltip("What a debug session claims to have been. Any activity will do - the week strip counts minutes, not which game they came from.")]
        [SerializeField] private ModuleType _moduleType = ModuleType.Temple;
        [Tooltip("Filled from the children by name - PlusTimeDayN and MinusTimeDayN, Monday is 1.")]
        [SerializeField] private List<Button> _plus = new List<Button>();
        [SerializeField] private List<Button> _minus = new List<Button>();

        private void Awake()
        {
            for (int i = 0; i < _plus.Count; i++)
            {
                // The loop variable is copied so each listener keeps its own day. A for loop's
                // variable is shared across iterations, so capturing it would hand every listener
                // the final count.
                int day = i;

                // A null button is skipped, but the index still counts, so the buttons after it
                // keep their days.
                if (_plus[i] != null)
                {
                    _plus[i].onClick.AddListener(() => Add(day));
                }
            }

            for (int i = 0; i < _minus.Count; i++)
            {
                int day = i;

                if (_minus[i] != null)
                {
                    _minus[i].onClick.AddListener(() => Remove(day));
                }
            }
        }

        private void Add(int dayIndex)
        {
            DebugPlayHistory.AddPlay(DateOf(dayIndex), TimeSpan.FromMinutes(_stepMinutes), _moduleType);
        }

        private void Remove(int dayIndex)
        {
            // Removal takes no module type, only the date and the amount.
            DebugPlayHistory.RemovePlay(DateOf(dayIndex), TimeSpan.FromMinutes(_stepMinutes));
        }

        private static DateTime DateOf(int dayIndex)
        {
            // Index 0 is the week start and index 3 is three days later. The week is worked out
            // from the current local time on each press, so presses after the week turns over land
            // in the new week.
            return WeekActivity.WeekStartFor(TimeProvider.LocalNow).AddDays(dayIndex);
        }
    }
}
