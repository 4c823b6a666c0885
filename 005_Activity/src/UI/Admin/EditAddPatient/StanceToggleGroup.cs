/*
 * Maps SimpleStance onto a two-toggle ValvotixToggleGroup and back: Standing is toggle 0 and
 * Sitting is toggle 1.
 */
namespace UI.Admin.EditAddPatient
{
    using System;
    using global::General.Globals;

    public class StanceToggleGroup : ValvotixToggleGroup
    {
        public void Initialize(SimpleStance stance)
        {
            Initialize(ConvertFromStanceToSideForUI(stance));
        }

        public SimpleStance GetValue()
        {
            switch (Value)
            {
                case 0:     return SimpleStance.Standing;
                case 1:     return SimpleStance.Sitting;
                // Any other selected index, and any other SimpleStance value in the conversion
                // below, throws InvalidOperationException.
                default:    throw new InvalidOperationException("Invalid Stance value");
            }
        }

        private int ConvertFromStanceToSideForUI(SimpleStance stance)
        {
            switch (stance)
            {
                case SimpleStance.Standing: return 0;
                case SimpleStance.Sitting:  return 1;
                default:                    throw new InvalidOperationException("Invalid Stance value");
            }
        }
    }
}
