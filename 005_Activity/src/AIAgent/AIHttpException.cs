using System;

namespace AIAgent
{
    /// <summary>
    /// Structured network failure from <see cref="AIHttp.SendAsync"/> /
    /// <see cref="AIHttp.StreamLinesAsync"/>. Carries everything the orchestration
    /// + agents layers need to reason about the failure (HTTP status, raw body,
    /// provider tag, endpoint, optional retry-after hint) without re-parsing
    /// exception messages.
    /// </summary>
    public sealed class AIHttpException : Exception
    {
        /// <summary>HTTP status code, or 0 for transport failures (DNS / connection refused / TLS).</summary>
        public int    StatusCode        { get; }
        /// <summary>Raw response body (or null for transport failures).</summary>
        public string ResponseBody      { get; }
        /// <summary>Provider name as passed by the caller (e.g. "OpenAI", "Claude").</summary>
        public string Provider          { get; }
        /// <summary>Full request URL.</summary>
        public string Endpoint          { get; }
        /// <summary>
        /// Parsed Retry-After header (seconds) when present. null otherwise.
        /// AIHttp's retry loop honours this hint on a 429 instead of using
        /// its own exponential schedule.
        /// </summary>
        public int?   RetryAfterSeconds { get; }

        /// <summary>
        /// StatusCode 0 means no HTTP response was received, and ShouldRetry treats it as
        /// retryable.
        /// </summary>
        public AIHttpException(int statusCode, string responseBody, string provider, string endpoint, string message, int? retryAfterSeconds = null)
            : base(message)
        {
            StatusCode        = statusCode;
            ResponseBody      = responseBody;
            Provider          = provider;
            Endpoint          = endpoint;
            // This is set from the response header for any status, but the retry loop only acts on
            // it when StatusCode is 429, clamping it to 16 s.
            RetryAfterSeconds = retryAfterSeconds;
        }
    }
}
