/*
 * ValueCalibrator for one fixed RomLocation, with its adjustment step overridden to 0.175.
 */
namespace Activity.General.Rom
{
    public class RomValueCalibrator : ValueCalibrator
    {
        public readonly RomLocation Location;

        protected override float AdjustAmount => 0.175f;

        public RomValueCalibrator(RomLocation location, float startValue) : base(startValue)
        {
            Location = location;
        }
    }
}
