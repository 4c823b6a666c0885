using System;
using General.Debugging;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace GlobalBehaviours
{
    /// <summary>
    /// Holds the app's target frame rate mode; ToggleFPSLockMode cycles 30 → 60 → 90 → uncapped →
    /// 30.
    /// </summary>
    public static class TargetFramerateSetter
    {
        public enum Mode
        {
            Default30,
            High60,
            Editor90,
            Max
        }

        public static Mode FpsMode { get; private set; }

        public const int DefaultFramerate = 30;
        /// <summary>
        /// -1 tells Unity to use the platform default, with no fixed cap.
        /// </summary>
        public const int MaxAchieveableFramerate = -1;

        public static void InitializeToDefaultSetting()
        {
            // targetFrameRate is ignored while vSync is on, so vSync must be off; the assert flags
            // a project setting that differs, and the next line forces it off anyway.
            Assert.IsTrue(QualitySettings.vSyncCount == 0);
            QualitySettings.vSyncCount = 0;
            SetFPSLockMode(GetTargetFramerateMode());
        }

        private static Mode GetTargetFramerateMode()
        {
            // Editor defaults to 90 and builds to 30, so editor performance runs ahead of devices.
            if (Application.isEditor)
            {
                return Mode.Editor90;
            }
            return Mode.Default30;
        }

        public static void ToggleFPSLockMode()
        {
            switch (FpsMode)
            {
                case Mode.Default30:
                    SetFPSLockMode(Mode.High60);
                    break;
                case Mode.High60:
                    SetFPSLockMode(Mode.Editor90);
                    break;
                case Mode.Editor90:
                    SetFPSLockMode(Mode.Max);
                    break;
                case Mode.Max:
                    SetFPSLockMode(Mode.Default30);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Note that using 90 in the editor is not a good representation of how the game/sensor will perform on a lower spec device
        /// </summary>
        public static void SetFPSLockMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.Default30:
                    Application.targetFrameRate = DefaultFramerate; // 30 causes inconsistency in animation and sensor performance, 60 e.g. was a huge amount smoother for both on web
                    break;
                case Mode.High60:
                    Application.targetFrameRate = 60; // will just lead to same update order as web sensor, on performant machines
                    break;
                case Mode.Editor90:
                    Application.targetFrameRate = 90;
                    break;
                case Mode.Max:
                    Application.targetFrameRate = MaxAchieveableFramerate;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }

            // Set only after a valid mode is applied; an unknown mode throws and leaves the old
            // mode in place.
            FpsMode = mode;
        }
    }
}
