namespace Activity.General.Rom
{
    public class ArcValueCalibrator : ValueCalibrator
    {
        private readonly bool _canAdjust;

        private const float InRangeValue = 0.1f;

        protected override float AdjustAmount => 0.125f;
        protected override float MaxValue => 1.25f;

        public ArcValueCalibrator(float startValue, bool canAdjust) : base(startValue)
        {
            _canAdjust = canAdjust;
        }
        /// <summary>
        /// Call at end of exercises in order to change the arc size for the next exercise
        /// </summary>
        public void CalibrateValue(bool success, float targetRange)
        {
            if (!_canAdjust)
            {
                return;
            }

            // Only calibrates when the arc is at most 0.1 above the target range; e.g. arc 0.9
            // with target 0.75 is out of range and skipped.
            if (Value - targetRange > InRangeValue)
            {
                return;
            }

            ReportResult(success);
        }
    }
}
