/*
 * Matches a spoken movement name against a list of names. Both sides are normalized by Simplified,
 * which keeps lowercase letters and digits, and by Stem, which strips a simple suffix.
 */
using System.Collections.Generic;
using System.Text;

namespace UI.HomeScreen.Panels
{
	public static class MovementNameMatch
	{
		/// <summary>
		/// An exact stem match returns at once. Otherwise the result is the first name whose stem
		/// contains, or is contained in, the spoken stem. Returns -1 for a null list, an empty
		/// spoken stem or no match.
		/// </summary>
		public static int IndexOfBest(string spoken, IReadOnlyList<string> names)
		{
			if (names == null)
			{
				return -1;
			}
			string text = Stem(spoken);
			if (text.Length == 0)
			{
				return -1;
			}
			int result = -1;
			for (int i = 0; i < names.Count; i++)
			{
				string text2 = Stem(names[i]);
				if (text2.Length != 0)
				{
					if (text2 == text)
					{
						return i;
					}
					if (result < 0 && (text2.Contains(text) || text.Contains(text2)))
					{
						result = i;
					}
				}
			}
			return result;
		}

		public static string Stem(string value)
		{
			string text = Simplified(value);
			// Length guards leave short words alone. For example, "running" becomes "runn" and
			// then "run", "jumped" becomes "jump", and "squats" becomes "squat".
			if (text.Length > 5 && text.EndsWith("ing"))
			{
				return Undouble(text.Substring(0, text.Length - 3));
			}
			if (text.Length > 4 && text.EndsWith("ed"))
			{
				return Undouble(text.Substring(0, text.Length - 2));
			}
			if (text.Length > 2 && text.EndsWith("s"))
			{
				return text.Substring(0, text.Length - 1);
			}
			return text;
		}

		private static string Undouble(string text)
		{
			int num = text.Length - 1;
			if (text.Length < 2 || text[num] != text[num - 1])
			{
				return text;
			}
			// Only a doubled consonant is reduced, so "seeing" becomes "see" and keeps its double
			// e.
			if (!IsVowel(text[num]))
			{
				return text.Substring(0, num);
			}
			return text;
		}

		private static bool IsVowel(char c)
		{
			if (c != 'a' && c != 'e' && c != 'i' && c != 'o')
			{
				return c == 'u';
			}
			return true;
		}

		public static string Simplified(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			StringBuilder stringBuilder = new StringBuilder();
			string text = value;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				// Punctuation and spaces are dropped, so "Push-Ups" becomes "pushups".
				if (char.IsLetterOrDigit(c))
				{
					stringBuilder.Append(char.ToLowerInvariant(c));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
