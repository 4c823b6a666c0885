using System.Text;

namespace AIAgent
{
    /// <summary>
    /// Accumulates streamed text deltas and yields complete sentences.
    ///
    /// Callers feed each token delta in their stream-callback order; this buffer
    /// emits text the moment it sees a "." "!" "?" or "\n" terminator.
    /// Call <see cref="Flush"/> when the stream ends to recover any trailing
    /// text that did not hit a terminator.
    ///
    /// This implementation is single-threaded — callers must serialize AddDelta
    /// and Flush themselves.
    /// </summary>
    public class SentenceBuffer
    {
        private readonly StringBuilder _buffer = new();

        /// <summary>
        /// Walks the current buffer backward looking for the last sentence
        /// terminator. If found, everything up to and including it is extracted
        /// and removed, and that slice is returned. Otherwise returns null (nothing
        /// complete yet).
        /// </summary>
        public string AddDelta(string delta)
        {
            if (string.IsNullOrEmpty(delta)) return null;

            _buffer.Append(delta);

            int cutIndex = -1;
            for (int i = _buffer.Length - 1; i >= 0; i--)
            {
                char ch = _buffer[i];
                if (ch == '.' || ch == '!' || ch == '?' || ch == '\n')
                {
                    cutIndex = i;
                    break;
                }
            }

            if (cutIndex < 0) return null;

            // Cuts at the last terminator, so one delta such as "Hi. Yes." comes out as a single
            // two-sentence string. The text after it stays buffered.
            string sentence = _buffer.ToString(0, cutIndex + 1);
            _buffer.Remove(0, cutIndex + 1);

            // Text ending only in a newline or a whitespace run is dropped here. It has already
            // been removed from the buffer.
            return string.IsNullOrWhiteSpace(sentence) ? null : sentence;
        }

        /// <summary>
        /// Returns any remaining buffered text and clears the buffer.
        /// Call this once the token stream is done.
        /// </summary>
        public string Flush()
        {
            if (_buffer.Length == 0) return null;

            string result = _buffer.ToString();
            _buffer.Clear();
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }
    }
}
