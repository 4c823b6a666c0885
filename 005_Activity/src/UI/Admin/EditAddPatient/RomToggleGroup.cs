/*
 * Maps RangeOfMotion onto a two-toggle ValvotixToggleGroup and back: Full is toggle 0 and Limited
 * is toggle 1.
 */
namespace UI.Admin.EditAddPatient
{
    using System;
    using global::General.Globals;

    public class RomToggleGroup : ValvotixToggleGroup
    {
        public void Initialize(RangeOfMotion rom)
        {
            Initialize(ConvertFromRomToSideForUI(rom));
        }

        public RangeOfMotion GetValue()
        {
            switch (Value)
            {
                case 0:     return RangeOfMotion.Full;
                case 1:     return RangeOfMotion.Limited;
                // Any selected index other than 0 or 1 throws InvalidOperationException, as does
                // any other RangeOfMotion value in the conversion below.
                default:    throw new InvalidOperationException("Invalid Stance value");
            }
        }

        private int ConvertFromRomToSideForUI(RangeOfMotion stance)
        {
            switch (stance)
            {
                case RangeOfMotion.Full:    return 0;
                case RangeOfMotion.Limited: return 1;
                default:            throw new InvalidOperationException("Invalid Rom value");
            }
        }
    }
}
