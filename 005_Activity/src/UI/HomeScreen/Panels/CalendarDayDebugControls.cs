using System;
using General;
using General.Configuration;
using General.PlayHistory;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Plus and minus buttons on a calendar day, for putting play in and taking it back out of that
    /// day while testing how much play matters to a month's badge. Goes through the debug play
    /// history.
    /// </summary>
    public class CalendarDayDebugControls : MonoBehaviour
    {
        [Tooltip("How much one press is worth.")]
        [SerializeField] private int _stepMinutes = 5;
        [Tooltip("What a debug session claims to have been. Any activity will do - the calendar counts minutes, not which game they came from.")]
        [SerializeField] private ModuleType _moduleType = ModuleType.Temple;

        [Tooltip("Filled from the children by name - PlusTime and MinusTime.")]
        [SerializeField] private Button _plus;
        [SerializeField] private Button _minus;

        private DateTime _date;

        private void Awake()
        {
            // Added once in Awake; adding them again on enable would make each press count twice.
            _plus.onClick.AddListener(Add);
            _minus.onClick.AddListener(Remove);
        }

        /// <summary>
        /// Told which date this overlay is standing on as the calendar draws it.
        /// </summary>
        public void SetDate(DateTime localDate)
        {
            // Time of day is dropped so every press on a cell lands on the same calendar day.
            _date = localDate.Date;
        }

        private void Add()
        {
            // Before the calendar has set a date, a press does nothing rather than writing play to
            // the default date.
            if (_date == default) return;
            DebugPlayHistory.AddPlay(_date, TimeSpan.FromMinutes(_stepMinutes), _moduleType);
        }

        private void Remove()
        {
            if (_date == default) return;
            DebugPlayHistory.RemovePlay(_date, TimeSpan.FromMinutes(_stepMinutes));
        }
    }
}
