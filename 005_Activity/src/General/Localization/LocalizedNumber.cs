/*
 * Formats an integer as an ordinal string in the current language, choosing the suffix rule from
 * LanguageSaveData.CurrentLanguage.
 */
using System;

namespace General.Localization
{
    public class LocalizedNumber
    {
        public static string LocalizedOrdinalNumber(int number)
        {
            string suffix = LanguageSaveData.CurrentLanguage switch
            {
                Language.English => GetOrdinalNumberSuffixEnglish(number),
                Language.French => GetOrdinalNumberSuffixFrench(number),
                _ => throw new ArgumentOutOfRangeException()
            };

            return $"{number}{suffix}";
        }

        private static string GetOrdinalNumberSuffixEnglish(int number)
        {
            // Zero and negative numbers get no suffix, so 0 formats as just 0.
            if (number < 1)
            {
                return "";
            }
            
            // Only the last two digits matter. 111 becomes 11 and gets th, 112 also gets th, while
            // 121 becomes 21 and gets st, and 22 gets nd.
            number %= 100;
            if (number >= 11 && number <= 13)
            {
                return "th";
            }
            
            return (number % 10) switch
            {
                1 => "st",
                2 => "nd",
                3 => "rd",
                _ => "th"
            };
        }
        
        private static string GetOrdinalNumberSuffixFrench(int number)
        {
            // French uses er only for 1 and e for every other value, including 0 and negatives, so
            // 2 becomes 2e.
            return number == 1 ? "er" : "e";
        }
    }
}
