using System;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// Applies at assembly level only; DateTime is taken when the attribute instance is
    /// constructed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    class BuildDateAttribute : Attribute
    {
        public BuildDateAttribute(string value) => DateTime = DateTime.Now;

        public DateTime DateTime { get; }
    }
}
