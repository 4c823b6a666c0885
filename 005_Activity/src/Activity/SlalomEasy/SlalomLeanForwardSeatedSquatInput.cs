/*
 * Lets a seated player use forward leaning in place of a squat. Each frame it reads the nose and
 * both shoulders and records the shoulder width and the nose-to-shoulder-line distance in
 * histories. It then compares each current value with a baseline read from its history. The width
 * ratio is scaled from 1 toward its required ratio, and the nose ratio from 1 toward its own
 * required ratio, each onto 0..1. Value is the larger of the two results. SetSquatDepthRatio sets
 * both required ratios from the round's squat depth.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using General.Utilities;
using InputValvotix;
using InputValvotix.MoveNet;
using InputValvotix.Skeleton;
using UnityEngine;

namespace Activity.SlalomEasy
{
    public class SlalomLeanForwardSeatedSquatInput : ISlalomSquatInput
    {
        private PoseSkeleton Skeleton { get; }

        public float Value { get; private set; }

        // required ratios set by squatting ratio
        private float _requiredWidthRatio;
        /// <summary>
        /// Both required ratios stay 0 until SetSquatDepthRatio runs. The game control calls it
        /// through SlalomEasyInput.SetSquatRatio in LoadRoundParameters.
        /// </summary>
        private float _requiredNoseToShoulderRatio;

        private float _width;
        private float _baseWidth;
        private float _widthRatio;

        private float _noseToShoulder;
        private float _baseNoseToShoulder;
        private float _noseToShoulderRatio;

        private Vector2 _nose;
        private Vector2 _shoulderLeft;
        private Vector2 _shoulderRight;

        // value percentiles used to calculate the 'base' value of both the width and nose-to-shoulder
        private const float BaseWidthValuePercentile = 0.1f;
        private const float BaseNoseToShoulderValuePercentile = 0.9f;

        /// <summary>
        /// Width and nose distance keep separate histories with different percentile settings, so
        /// each has its own baseline.
        /// </summary>
        private readonly ValueHistory _widthHistory = new ValueHistory(BaseWidthValuePercentile);
        private readonly ValueHistory _noseToShoulderHistory = new ValueHistory(BaseNoseToShoulderValuePercentile);

        public SlalomLeanForwardSeatedSquatInput()
        {
            this.Skeleton = Singleton<InputManager>.Instance.Skeleton;
        }

        public void Update()
        {
            // Positions are read first, so the history and both ratios use the same frame. The
            // current sample is added before the baselines are read.
            UpdateSkeleton();
            UpdateHistory();

            var width = UpdateWidthNormalizedValue();
            var noseToShoulder = UpdateNoseToShoulderNormalizedValue();

            // Taking the maximum lets either cue alone reach a full lean.
            Value = Mathf.Max(width, noseToShoulder);
        }

        public void DebugOnGUI()
        {
            DebugToScreen.OnGUIWatchLog($"Lean:{Value:F2}{Environment.NewLine}" +
                                        $"W_Ratio:{_widthRatio:F2} [Rq:{_requiredWidthRatio:F2}] | W:{_width:F2} | BaseW:{_baseWidth:F2}{Environment.NewLine}" +
                                        $"NtS_Ratio:{_noseToShoulderRatio:F2} | NtS:{_noseToShoulder:F2} | BaseNtS:{_baseNoseToShoulder:F2}");
        }

        /// <summary>
        /// Clears both baselines so they rebuild from new samples. SlalomEasyInput calls it when
        /// the skeleton overlay helper starts hiding.
        /// </summary>
        public void ResetYPosHistory() // wrong naming
        {
            _widthHistory.Reset();
            _noseToShoulderHistory.Reset();
        }

        private void UpdateSkeleton()
        {
            _nose = Skeleton.GetPosition(BodyPart.Nose);

            _shoulderLeft = Skeleton.GetPosition(BodyPart.ShoulderLeft);
            _shoulderRight = Skeleton.GetPosition(BodyPart.ShoulderRight);
        }

        private void UpdateHistory()
        {
            var timestamp = Skeleton.Timestamp;

            var width = GetShoulderWidth();
            _widthHistory.Add(width, timestamp);

            var noseToShoulder = GetNoseToShoulderDist();
            _noseToShoulderHistory.Add(noseToShoulder, timestamp);
        }

        private float UpdateWidthNormalizedValue()
        {
            // the ratio between the base (not leaning) and the current shoulder width
            _width = GetShoulderWidth();
            _baseWidth = GetBaseShoulderWidth();
            // An empty or zero baseline gives a ratio of 0 instead of dividing by zero.
            _widthRatio = _baseWidth > 0 ? _width / _baseWidth : 0;

            // Scales the width ratio from the range 1..required onto 0..1, so an unchanged width
            // gives 0 and reaching the required ratio gives 1.
            return GameMath.ScaleRangeWithLimiter(_widthRatio, 1f, _requiredWidthRatio, 0, 1);
        }

        private float UpdateNoseToShoulderNormalizedValue()
        {
            // the ratio between the base (not forward lean) and the current forward-lean value
            _noseToShoulder = GetNoseToShoulderDist();
            _baseNoseToShoulder = GetBaseNoseToShoulderDist();
            _noseToShoulderRatio = _baseNoseToShoulder > 0 ? _noseToShoulder / _baseNoseToShoulder : 0;

            // Here the required ratio is below 1, so the nose must come closer to the shoulder
            // line than its baseline to raise the value.
            return GameMath.ScaleRangeWithLimiter(_noseToShoulderRatio, 1f, _requiredNoseToShoulderRatio, 0, 1);
        }

        /// <summary>
        /// Maps the squat ratio range 0.3..0.8 onto the lean targets. For example, 0.55, halfway
        /// through the range, gives a required width ratio of 1.125 and a required nose ratio of
        /// 0.65.
        /// </summary>
        public void SetSquatDepthRatio(float ratio)
        {
            _requiredWidthRatio = GameMath.ScaleRangeWithLimiter(ratio,
                SlalomConfigMapper.MinSquatRatio,
                SlalomConfigMapper.MaxSquatRatio,
                SlalomConfigMapper.MinLeanForwardWidthRatio,
                SlalomConfigMapper.MaxLeanForwardWidthRatio);

            _requiredNoseToShoulderRatio = GameMath.ScaleRangeWithLimiter(ratio,
                SlalomConfigMapper.MinSquatRatio,
                SlalomConfigMapper.MaxSquatRatio,
                SlalomConfigMapper.EasyLeanForwardNoseToShoulderRatio,
                SlalomConfigMapper.HardLeanForwardNoseToShoulderRatio);
        }

        public void CheckSquatGateTimeThreshold(float maxTimeBetweenSquats)
        {
            // Uses the same static check as the standing squat input.
            SlalomSquatInput.CheckSquatGateTimeThreshold_Helper(maxTimeBetweenSquats);
            return;
        }

        public void NotifySquatObstacleEncountered()
        {
            // no action needed
        }

        private float GetShoulderWidth()
        {
            return (_shoulderRight - _shoulderLeft).magnitude;
        }

        private float GetBaseShoulderWidth()
        {
            return _widthHistory.GetValue();
        }

        private float GetNoseToShoulderDist()
        {
            // Measures from the nose to the nearest point on the segment between the shoulders,
            // not to the infinite line.
            var closestPointOnSurface = GameMath.GetClosestPointOnLineSegment(_nose, _shoulderLeft, _shoulderRight);

            var noseToSurfaceDist = Vector3.Distance(_nose, closestPointOnSurface);

            var vertDist = (_nose.y - closestPointOnSurface.y);
            // When the nose's y is below that point's y, the distance counts as 0.
            if (vertDist < 0) noseToSurfaceDist = 0;

            return noseToSurfaceDist;
        }

        private float GetBaseNoseToShoulderDist()
        {
            return _noseToShoulderHistory.GetValue();
        }
    }
}
