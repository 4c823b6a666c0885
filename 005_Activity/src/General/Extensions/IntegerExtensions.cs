/*
 * Lets an int produce its localized ordinal text through LocalizedNumber.
 */
using General.Localization;

namespace General.Extensions
{
    public static class IntegerExtensions
    {
        public static string LocalizedOrdinal(this int number) => LocalizedNumber.LocalizedOrdinalNumber(number);
    }
}
