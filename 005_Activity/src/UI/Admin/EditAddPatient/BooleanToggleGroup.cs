/*
 * Maps true to toggle 0 and false to toggle 1, and GetValue inverts back, so index 0 reads as
 * true.
 */
namespace UI.Admin.EditAddPatient
{
    using System;

    public class BooleanToggleGroup : ValvotixToggleGroup
    {
        public void Initialize(bool value)
        {
            Initialize(Convert.ToInt32(!value));
        }

        public bool GetValue()
        {
            return !Convert.ToBoolean(Value);
        }
    }
}
