/*
 * Collapses runs of identical log messages. The first repeat goes out with a duplicate warning and
 * later repeats are suppressed. When a different message then arrives, the last stored duplicate
 * is handed back so the caller can send a summary. For messages A, A, A, B the verdicts are Send,
 * SendWithDupWarning, Suppress, then Send with A returned as the suppressed message.
 */
namespace General.Debugging
{    
    public class FilterResult
    {
        public FilterVerdict Verdict { get; }
        public LogMessage SuppressedMessage { get; }

        public FilterResult(FilterVerdict verdict, LogMessage suppressedMessage = null)
        {
            Verdict = verdict;
            SuppressedMessage = suppressedMessage;
        }
    }

    public class DuplicateMessageFilter
    {
        private LogMessage _lastMessage;
        private bool _dupAcknowledged;
        private bool _hasSuppressed;

        public FilterResult Submit(LogMessage message)
        {
            if (message.IsSameMessage(_lastMessage))
            {
                if (_dupAcknowledged)
                {
                    _hasSuppressed = true;
                    return new FilterResult(FilterVerdict.Suppress);
                }

                _dupAcknowledged = true;
                _hasSuppressed = false;
                // Stores a copy, so edits the caller later makes to the sent message, such as
                // added prefixes, do not change what the next message is compared against.
                _lastMessage = new LogMessage(message);

                return new FilterResult(FilterVerdict.SendWithDupWarning);
            }

            LogMessage flushMessage = null;
            if (_hasSuppressed)
            {
                flushMessage = _lastMessage;
            }
            _dupAcknowledged = false;
            _hasSuppressed = false;
            _lastMessage = new LogMessage(message);
                
            return new FilterResult(FilterVerdict.Send, flushMessage);
        }
    }
}
