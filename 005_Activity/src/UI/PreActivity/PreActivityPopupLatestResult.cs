using Activity.Configs;
using General;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

namespace UI.PreActivity
{
    public class PreActivityPopupLatestResult : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _timeDisplay;
        [SerializeField] private TextMeshProUGUI _levelDisplay;
        [SerializeField] private Localize _exertionDisplay;

        public void SetContent(TimeSpan time, int level, RPEValue exertion)
        {
            // Shows total minutes, so times of an hour or more count on past 59. For example,
            // 1:02:05 displays as 62:05.
            _timeDisplay.text = $"{(int)time.TotalMinutes}:{time.Seconds:00}";
            _levelDisplay.text = level.ToString();

            // Negative RPE values map to a NotSpecified localization term; other values use the
            // enum name in the term.
            var rpeText = ((int)exertion) > -1 ? exertion.ToString() : "NotSpecified";
            _exertionDisplay.Term = $"RPE/{rpeText}";
        }
    }
}
