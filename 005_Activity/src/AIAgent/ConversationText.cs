namespace AIAgent
{
    /// <summary>
    /// What the conversation modules write to the log in place of the user's or the agent's words.
    /// The words themselves are logged only in builds with verbose AI diagnostics
    /// (<see cref="AIAgentDiagnostics"/>), on one line and cut to <see cref="MaxLogLength"/>
    /// characters; other builds log only their length.
    /// </summary>
    public static class ConversationText
    {
        public const int MaxLogLength = 200;

        public static string ForLog(string text)
        {
            if (text == null)
            {
                return "<null>";
            }
            if (!AIAgentDiagnostics.Enabled)
            {
                return "<" + text.Length + " chars>";
            }
            string line = text.Replace("\r", " ").Replace("\n", " ");
            return line.Length > MaxLogLength ? line.Substring(0, MaxLogLength) + "…" : line;
        }
    }
}
