using System.Text;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Builds the context block an AI copy prompt carries when its headline comes from a home-screen story.
    /// </summary>
    /// <remarks>
    /// Compact and standing on its own: headline, fact, panel, subject, freshness, and nothing else.
    /// </remarks>
    public static class HomeStoryBrief
    {
        /// <summary>
        /// The block's start.
        /// </summary>
        public const string Header = "### CONTEXT: HOME_HIGHLIGHT";

        /// <summary>
        /// The block's end.
        /// </summary>
        private const string Footer = "### END CONTEXT";

        /// <summary>
        /// The block for a round's visible winner, or an empty string when the headline is empty.
        /// </summary>
        /// <param name="subject">Who or what the headline is about. Left out when empty.</param>
        /// <param name="fact">The winning story's own one-sentence account of what it reported. Left out when empty.</param>
        /// <param name="route">The panel whose tile the winner was told from.</param>
        /// <param name="isNews"><c>true</c> when the story is new.</param>
        public static string Build(
            string headline,
            HomeRoute route,
            bool isNews,
            string subject = null,
            string fact = null)
        {
            // Whitespace-only headlines count as empty, so no context block is produced for them.
            if (string.IsNullOrWhiteSpace(headline))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.Append(Header).Append('\n');
            sb.Append("{\n");
            sb.Append($"  \"headline\": \"{Escape(headline)}\",\n");

            if (!string.IsNullOrWhiteSpace(fact))
            {
                sb.Append($"  \"fact\": \"{Escape(fact)}\",\n");
            }

            // The panel label is not escaped, unlike the other values.
            sb.Append($"  \"panel\": \"{HomeRouteNames.LabelFor(route)}\",\n");

            if (!string.IsNullOrWhiteSpace(subject))
            {
                sb.Append($"  \"subject\": \"{Escape(subject)}\",\n");
            }

            sb.Append($"  \"is_new\": {(isNews ? "true" : "false")},\n");
            // This is the last field, so it carries no trailing comma; any field added after it
            // must add one here.
            sb.Append("  \"already_on_screen\": true\n");
            sb.Append("}\n");
            sb.Append(Footer);

            return sb.ToString();
        }

        /// <summary>
        /// Escapes backslashes and quotes, turns line breaks into spaces and trims, so a value cannot break the block.
        /// </summary>
        private static string Escape(string text) =>
            text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", " ").Trim();
    }
}
