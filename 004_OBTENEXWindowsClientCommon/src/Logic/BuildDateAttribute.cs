using System;
using System.Globalization;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    /// <summary>
    /// Applies at assembly level only; DateTime is parsed from the build date string given
    /// to the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    class BuildDateAttribute : Attribute
    {
        public BuildDateAttribute(string value) => DateTime = DateTime.Parse(value, CultureInfo.InvariantCulture);

        public DateTime DateTime { get; }
    }
}
