using System.Text.RegularExpressions;

namespace AIAgent
{
    /// <summary>
    /// Static utility class for processing AI-inserted emotion tags in user messages.
    /// Tags are inline markers like [happy], [sad], [laughing] within message text.
    /// </summary>
    public static class AIAgentEmotionTags
    {
        /// <summary>
        /// Regular expression to match the known emotion tags in text (case-insensitive).
        /// </summary>
        private static readonly Regex KnownTagPattern = new Regex(@"\[(happy|sad|angry|surprised|fearful|disgusted|laughing|whispering)\]",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Pattern to match an unknown tag at the START of a sentence (for sentence-level cleanup).
        /// Matches any [word] token that isn't a known emotion tag.
        /// </summary>
        private static readonly Regex LeadingUnknownTagPattern = new Regex(@"^\[(?!happy\]|sad\]|angry\]|surprised\]|fearful\]|disgusted\]|laughing\]|whispering\])\w+\]\s*",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Pattern to clean up multiple consecutive spaces after tag removal.
        /// </summary>
        private static readonly Regex MultipleSpaces = new Regex(@"  +", RegexOptions.Compiled);

        /// <summary>
        /// Strips all emotion tags from text for display to user.
        /// </summary>
        public static string StripTags(string text)
        {
            // Null and empty input come back unchanged rather than as an empty string, so callers
            // may still see null.
            if (string.IsNullOrEmpty(text))
                return text;

            // Remove only known [tag] from text
            string result = KnownTagPattern.Replace(text, "");

            // Defense-in-depth: strip unknown tag at start of sentence (leaked from LLM in streaming)
            result = LeadingUnknownTagPattern.Replace(result, "");

            // Clean up multiple consecutive spaces
            result = MultipleSpaces.Replace(result, " ");

            // Trim leading/trailing whitespace
            result = result.Trim();

            // The order matters: tags are removed first, then the leading unknown tag, then
            // doubled spaces are collapsed and the ends trimmed. Collapsing before removal would
            // leave gaps where tags were.
            return result;
        }

        /// <summary>
        /// Strips only unknown emotion tags (not the 8 known ones) from the start of sentences.
        /// </summary>
        public static string StripUnknownTags(string text)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(text))
                return text;

            // Known tags are kept, since this runs on sentences bound for speech. Only one leading
            // unknown tag is removed, because the pattern is anchored at the start and matches
            // once.
            string result = LeadingUnknownTagPattern.Replace(text, "");
            result = MultipleSpaces.Replace(result, " ");
            // The result is trimmed, so a sentence holding only an unknown tag becomes empty, and
            // callers skip it with IsNullOrWhiteSpace.
            return result.Trim();
        }

        /// <summary>
        /// Returns an empty string.
        /// </summary>
        public static string GetPromptInstructions()
        {
            // Always returns an empty string, so appending it to a prompt adds nothing.
            return string.Empty;
        }
    }
}
