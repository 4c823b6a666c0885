// Stand-in for EasyButtons (EasyButtons.ButtonAttribute): marks a method shown as an inspector button.
using System;

namespace EasyButtons
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name = null)
        {
        }
    }
}
