/*
 * Maps the Side enum onto the three toggles of a ValvotixToggleGroup and back: Left is toggle 0,
 * Both is toggle 1 and Right is toggle 2.
 */
namespace UI.Admin.EditAddPatient
{
    using System;
    using global::General.Globals;

    public class ArmToggleGroup : ValvotixToggleGroup
    {
        public void Initialize(Side side)
        {
            Initialize(ConvertFromSideToSideForUI(side));
        }

        public Side GetValue()
        {
            switch (Value)
            {
                case 0:     return Side.Left;
                case 1:     return Side.Both;
                case 2:     return Side.Right;
                // Any other selected index, and any Side value other than the three handled in the
                // conversion below, throws InvalidOperationException.
                default:    throw new InvalidOperationException("Invalid PlayingSide value");
            }
        }

        private int ConvertFromSideToSideForUI(Side side)
        {
            switch (side)
            {
                case Side.Left:     return 0;
                case Side.Both:     return 1;
                case Side.Right:    return 2;
                default:            throw new InvalidOperationException("Invalid PlayingSide value");
            }
        }
    }
}
