namespace WCF
{
    /// <summary>
    /// Where a logged conversation message came from: the speech, text and voice providers that
    /// made it, and a JSON blob of timings. Every field may be null; it travels on the
    /// conversation-log request.
    /// </summary>
    public struct ConversationLogDiagnostics
    {
        public string SttProvider;
        public string TextGenProvider;
        public string ModelId;
        public string TtsProvider;
        public string TtsVoice;
        public string DiagnosticsJson;
    }
}
