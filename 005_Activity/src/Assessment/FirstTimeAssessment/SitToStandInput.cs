/*
 * Counts sit-to-stand reps from the filtered skeleton. It tracks the height of the shoulder
 * midpoint and switches between Sitting and Standing with a margin scaled by shoulder width.
 * OnSitToStandDetected is raised on every change from sitting to standing. Detection runs only
 * while the controller's InputOn is true, and every change of that flag resets to seated with the
 * large initial margin. Debug text is rebuilt during detection and drawn by OnGUI when debugging
 * is visible.
 */
using System.Text;
using GlobalBehaviours;
using General.Attributes;
using General.Debugging;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;
using General;

namespace Assessment.FirstTimeAssessment
{
    public class SitToStandInput : ValvotixMonoBehaviour
    {
        /// <summary>
        /// The margin is this fraction of shoulder width. For example, a shoulder width of 0.2
        /// needs a rise or fall of 0.15.
        /// </summary>
        private const float StanceChangeThreshold = 0.75f;
        /// <summary>
        /// The margin to start from after a reset. SmoothDamp then eases it toward 0.75 × shoulder
        /// width, taking roughly ThresholdSmoothTime, so the first frames need a large movement to
        /// count.
        /// </summary>
        private const float InitialStanceChangeThreshold = 1.125f;
        /// <summary>
        /// While standing, a sit is accepted only if the shoulders are also below this height, in
        /// the skeleton's coordinate space.
        /// </summary>
        private const float MaxSittingYThreshold = 0.9f;
        /// <summary>
        /// While sitting, shoulders above this height count as standing no matter how little they
        /// rose.
        /// </summary>
        private const float AutoStandingYThreshold = 0.99f;
        private const float ThresholdSmoothTime = 0.5f;

        public delegate void SitToStandDetectedEvent();

        public event SitToStandDetectedEvent OnSitToStandDetected;
        [FindInScene] private FirstTimeAssessmentController _uxController;

        /// <summary>
        /// The lowest y seen while sitting. It starts at +∞ so the first sample becomes the
        /// minimum.
        /// </summary>
        private float _minY = float.PositiveInfinity;
        /// <summary>
        /// The highest y seen while standing. It starts at −∞ so the first sample becomes the
        /// maximum.
        /// </summary>
        private float _maxY = float.NegativeInfinity;
        private StanceState _stanceState;
        private string _debugString;

        private float _smoothedThreshold;
        private float _thresholdVelocity;

        private bool _inputOn;

        private bool BrowserSensorDebugVisible => General.Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.MoveNetDebugVisible;

        private enum StanceState
        {
            Sitting,
            Standing
        }

        protected override void Awake()
        {
            base.Awake();
            Reset();
        }

        void Update()
        {
            bool expectedShouldBePlaying = this._uxController.InputOn;

            // A reset happens on every change, on or off. Turning input back on therefore starts
            // seated, with fresh extremes and the initial margin.
            if (this._inputOn != expectedShouldBePlaying)
            {
                Reset();
                this._inputOn = expectedShouldBePlaying;
            }

            if (expectedShouldBePlaying)
            {
                DetectRep(General.Globals.Singleton<InputManager>.Instance.SkeletonFiltered);
            }
        }

        void OnGUI()
        {
            if (General.Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible)
            {
                DebugToScreen.OnGUIWatchLog(_debugString);
            }
        }

        /// <summary>
        /// Frames without an active pose return at once. State, extremes and the debug string stay
        /// as they were.
        /// </summary>
        private void DetectRep(PoseSkeleton skeleton)
        {
            if (!skeleton.HasActivePose)
                return;

            float shoulderLen;
            float y;

            // Only the distance and midpoint of the two shoulders are used, so which point is
            // called left or right does not change the result.
            Vector2 rightShoulder = skeleton.GetPosition(BodyPart.ShoulderLeft);
            Vector2 leftShoulder = skeleton.GetPosition(BodyPart.ShoulderRight);
            shoulderLen = (rightShoulder - leftShoulder).magnitude;
            y = ((rightShoulder + leftShoulder) / 2f).y;

            float unsmoothedThreshold = StanceChangeThreshold * shoulderLen;

            // Avoid NaN
            if (!Mathf.Approximately(shoulderLen, 0f))
            {
                _smoothedThreshold = Mathf.SmoothDamp(_smoothedThreshold, unsmoothedThreshold, ref _thresholdVelocity, ThresholdSmoothTime, float.PositiveInfinity, Time.unscaledDeltaTime);
            }

            // Either condition alone is enough to count as standing. Example: minY 0.5 with margin
            // 0.15 fires once y > 0.65, and any y > 0.99 fires at once.
            if (_stanceState == StanceState.Sitting)
            {
                if (y < _minY)
                    _minY = y;

                bool stoodUpRelatively = y > _minY + _smoothedThreshold;
                bool stoodUpAbsolutely = y > AutoStandingYThreshold;

                if (stoodUpRelatively || stoodUpAbsolutely)
                {
                    // maxY is seeded with the current height and minY is cleared. The next sit is
                    // then measured from this point, and the event fires once per transition.
                    _stanceState = StanceState.Standing;
                    _maxY = y;
                    _minY = float.PositiveInfinity;
                    OnSitToStandDetected?.Invoke();
                }
            }
            else
            {
                // Both conditions are needed to count as sitting. Example: maxY 1.0 with margin
                // 0.15 needs y < 0.85, which is also below 0.9. With maxY 0.95, y must fall below
                // 0.8.
                if (y > _maxY)
                    _maxY = y;

                bool satDownRelatively = y < _maxY - _smoothedThreshold;
                bool satDownAbsolutely = y < MaxSittingYThreshold;

                if (satDownRelatively && satDownAbsolutely)
                {
                    _stanceState = StanceState.Sitting;
                    _minY = y;
                    _maxY = float.NegativeInfinity;
                }
            }

            // The debug text is rebuilt only while debugging is visible. Otherwise OnGUI is not
            // drawing it anyway.
            if (General.Globals.Singleton<GlobalBehaviour>.Instance.DebugHelper.DebugVisible)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"State: {_stanceState}");
                sb.AppendLine($"ShoulderLen: {shoulderLen:F2}");
                sb.AppendLine($"Threshold: {unsmoothedThreshold:F2}");
                sb.AppendLine($"Threshold (Smoothed): {_smoothedThreshold:F2}");
                sb.AppendLine($"Y: {y:F2}");
                sb.AppendLine($"MinY: {_minY:F2}");
                sb.AppendLine($"MaxY: {_maxY:F2}");

                _debugString = sb.ToString();
            }
        }

        /// <summary>
        /// Resets to seated with empty extremes, the initial margin and zero smoothing velocity.
        /// </summary>
        private void Reset()
        {
            _stanceState = StanceState.Sitting;
            _minY = float.PositiveInfinity;
            _maxY = float.NegativeInfinity;
            _smoothedThreshold = InitialStanceChangeThreshold;
            _thresholdVelocity = 0f;
            _debugString = "Reset";
        }
    }
}
