using System;
using General;
using TimeProvider = General.TimeProvider;
using General.Configuration;
using General.PlayHistory;
using UnityEngine;
using UnityEngine.UI;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One pair of plus/minus buttons that add or remove recorded play time for today,
    /// for the module the pair was set to. A debug control only.
    /// </summary>
    public class ActivityTimeDebugControls : MonoBehaviour
    {
        [Tooltip("How much one press is worth.")]
        [SerializeField] private int _stepMinutes = 5;

        [Tooltip("Filled from the children by name - PlusTime and MinusTime.")]
        [SerializeField] private Button _plus;

        [SerializeField] private Button _minus;

        private ModuleType _module;

        private void Awake()
        {
            // Listeners are added once in Awake and never removed; they live as long as the
            // buttons.
            _plus.onClick.AddListener(Add);
            _minus.onClick.AddListener(Remove);
        }

        /// <summary>
        /// The module this pair of buttons edits, so more than one pair can sit in the
        /// debug panel at once.
        /// </summary>
        public void SetActivity(ModuleType module) => _module = module;

        private void Add()
        {
            // Until SetActivity is called the module is None, and a press does nothing rather than
            // record time against no module.
            if (_module == ModuleType.None)
            {
                return;
            }

            // Always today's date at midnight, local time, so presses made across a day land on
            // the day they were made.
            DebugPlayHistory.AddPlay(Today, TimeSpan.FromMinutes(_stepMinutes), _module);
        }

        private void Remove()
        {
            if (_module == ModuleType.None)
            {
                return;
            }

            DebugPlayHistory.RemovePlay(Today, TimeSpan.FromMinutes(_stepMinutes), _module);
        }

        /// <summary>
        /// Date strips the time, so every press today writes to the same day's entry.
        /// </summary>
        private static DateTime Today => TimeProvider.LocalNow.Date;
    }
}
