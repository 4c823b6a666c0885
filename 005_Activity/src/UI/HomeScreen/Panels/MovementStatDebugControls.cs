using System;
using General.Configuration;
using General.PlayHistory;
using UI.PerformanceScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The two developer buttons beside a movement's numbers - Add and Remove - which move this
    /// movement's counters without anyone having to exercise, by writing to or taking from the
    /// play history.
    /// </summary>
    public class MovementStatDebugControls : MonoBehaviour
    {
        [Tooltip("How much of the movement one press is worth. Feet for a distance, repetitions for " +
            "everything else.")]
        [SerializeField] private int _step = 5;

        [Tooltip("How long the session a press writes lasts. A movement performed with no time " +
            "against it would be a state no played session can produce.")]
        [SerializeField] private int _stepMinutes = 5;

        // Filled from the children by name - Add and Remove.
        [Tooltip("Filled from the children by name - Add and Remove.")]
        [SerializeField] private Button _add;
        [SerializeField] private Button _remove;

        PerformanceMetricData _movement;

        void Awake()
        {
            // The buttons are used with no null check, so both must be assigned or Awake throws.
            _add.onClick.AddListener(Add);
            _remove.onClick.AddListener(Remove);
        }

        public void SetMovement(PerformanceMetricData movement)
        {
            _movement = movement;
        }

        void Add()
        {
            if (_movement == null)
                return;

            // A movement whose category maps to no activity cannot be filed and is only logged.
            ModuleType activity = DebugPlayHistory.ActivityFor(_movement.Category);
            if (activity == ModuleType.None)
            {
                Debug.LogWarning($"{_movement.MetricID} belongs to no badge category, so there is " +
                    "no activity to file a session under.", this);
                return;
            }

            // Filed as a session of its own on the picked debug day.
            DebugPlayHistory.AddMovement(DebugPlayDay.Pick(), System.TimeSpan.FromMinutes(_stepMinutes),
                activity, _movement.MetricID, _movement.Unit, _step);
        }

        void Remove()
        {
            if (_movement == null)
                return;

            // Only from the start of the current debug span up to today.
            DateTime now = Now;
            // Removes at most _step, and only within the debug span from its start to today.
            DebugPlayHistory.RemoveMovementWithin(DebugPlayDay.StartOfAsOf(now, DebugPlayDay.Span),
                now.Date, _movement.MetricID, _movement.Unit, _step);
        }

        static DateTime Now => global::General.TimeProvider.LocalNow;
    }
}
