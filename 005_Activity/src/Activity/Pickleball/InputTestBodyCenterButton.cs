/*
 * Cycles the player's lateral body tracking type through three settings from a UI button and shows
 * a one-letter label for the current one. Start reads the type already set on the player, so the
 * button begins in step with it, and then registers the click handler. Each click moves average to
 * hip to weighted and back to average. SetMode is the only place that writes _mode, the label and
 * the player's type, so the three always agree.
 */
using System;
using Activity.RockClimb;
using General;
using General.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Activity.Pickleball
{
    public class InputTestBodyCenterButton : ValvotixMonoBehaviour
    {
        private enum Mode
        {
            Test1_AverageMode,
            Test2_HipMode,
            Test3_Weighted,
        }
        
        [GetComponent] private Button _button;
        [SerializeField] private TMP_Text _text;

        [SerializeField] private PickleballPlayerController _player;

        /// <summary>
        /// Current mode. Only SetMode changes it, so it always matches the label text and the
        /// player's tracking type.
        /// </summary>
        private Mode _mode;
        
        protected override void Start()
        {
            base.Start();

            // Maps the player's starting type to a mode. ShoulderOnly has no mode here, so Start
            // throws NotSupportedException for it and the click listener is never added.
            switch (_player.LateralTrackingType)
            {
                case LateralBodyTrackingType.HipPriority:
                    SetMode(Mode.Test2_HipMode);
                    break;
                case LateralBodyTrackingType.ShoulderOnly:
                    throw new NotSupportedException();
                case LateralBodyTrackingType.HipShoulderAverage:
                    SetMode(Mode.Test1_AverageMode);
                    break;
                case LateralBodyTrackingType.HipShoulderWeighted:
                    SetMode(Mode.Test3_Weighted);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // Added after the first SetMode, so the starting mode is applied before any click can
            // arrive.
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            // Advances in a cycle. With the player on hip priority, one click gives weighted (W)
            // and the next gives average (A).
            switch (_mode)
            {
                case Mode.Test1_AverageMode:
                    SetMode(Mode.Test2_HipMode);
                    break;
                case Mode.Test2_HipMode:
                    SetMode(Mode.Test3_Weighted);
                    break;
                case Mode.Test3_Weighted:
                    SetMode(Mode.Test1_AverageMode);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetMode(Mode mode)
        {
            _mode = mode;
            _text.text = GetText(mode);
            // Writing the type back to the player is what changes tracking; the label only reports
            // it.
            _player.LateralTrackingType = GetTrackingType(mode);
        }

        private string GetText(Mode mode)
        {
            switch (mode)
            {
                case Mode.Test1_AverageMode:
                    return "A";
                case Mode.Test2_HipMode:
                    return "H";
                case Mode.Test3_Weighted:
                    return "W";
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        private LateralBodyTrackingType GetTrackingType(Mode mode)
        {
            switch (mode)
            {
                case Mode.Test1_AverageMode:
                    return LateralBodyTrackingType.HipShoulderAverage;
                case Mode.Test2_HipMode:
                    return LateralBodyTrackingType.HipPriority;
                case Mode.Test3_Weighted:
                    return LateralBodyTrackingType.HipShoulderWeighted;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
    }
}
