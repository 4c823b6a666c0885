using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace AIAgent
{
    /// <summary>
    /// Shared HTTPS client used by every AI provider. Solves the recurring
    /// problems with raw HttpWebRequest + UnityWebRequest patterns:
    ///  - all work on a thread-pool task so the main thread stays free
    ///  - full retry policy with jittered exponential backoff + Retry-After
    ///  - per-attempt and total-ms structured logging
    ///  - cooperative cancellation via CancellationToken (aborts the in-flight
    ///    request, not just discarding the callback)
    ///  - AIHttpException with the full response body and HTTP status, so
    ///    downstream code can classify errors (auth / rate-limit / timeout /
    ///    bad request) and surface useful diagnostics
    ///
    /// Each provider client supplies its own URL, body, auth header and Send
    /// semantics; AIHttp is just transport.
    /// </summary>
    public static class AIHttp
    {
        /// <summary>
        /// Backoff policy. A small budget is sufficient: a transient DNS or
        /// TCP hiccup recovers in one retry, the third attempt is the last
        /// shot before surfacing the error.
        /// </summary>
        private const int MaxAttempts = 3;
        /// <summary>
        /// Base delay before the first retry. Without Retry-After the waits before jitter are 500,
        /// 1000, 2000, then 4000 ms for every later retry.
        /// </summary>
        private const int BaseDelayMs = 500;
        /// <summary>
        /// Ceiling on the exponential term before jitter, so with jitter a single wait is at most
        /// 5000 ms.
        /// </summary>
        private const int MaxDelayMs = 4000;
        /// <summary>
        /// Scales the capped delay by a factor in [0.75, 1.25]. For example, a 1000 ms step becomes
        /// 750 to 1250 ms.
        /// </summary>
        private const double JitterFraction = 0.25; // ±25 % jitter to avoid thundering herd

        /// <summary>
        /// Default per-attempt HttpWebRequest.Timeout (ms). 30 s gives local
        /// providers (Ollama, whisper.cpp, llama.cpp on a slow box) enough
        /// headroom; per-provider clients can override via Request.TimeoutMs.
        /// </summary>
        public const int DefaultTimeoutMs = 30_000;
        /// <summary>
        /// Default ReadWriteTimeout (ms). Distinct from the connect/response
        /// timeout above — governs blocking Stream reads on the response
        /// socket, so a hung TCP after the response commits doesn't pin a
        /// worker thread forever. 20 s.
        /// </summary>
        public const int DefaultReadWriteTimeoutMs = 20_000;

        /// <summary>
        /// Per-attempt RNG. Static so jitter chosen for one call doesn't
        /// recycle through the same seed for the next call in the same frame.
        /// </summary>
        private static readonly System.Random _random = new System.Random();
        /// <summary>
        /// System.Random is not thread-safe, and the jitter and fault-injection rolls run from
        /// concurrent thread-pool continuations, so every use of _random takes this lock.
        /// </summary>
        private static readonly object _randomLock = new object();

        /// <summary>
        /// Per-session retry counter — incremented every time <see cref="SendAsync"/>
        /// or <see cref="StreamLinesAsync"/> actually schedules a retry attempt
        /// (i.e. the previous attempt failed and we're about to re-run). Reset
        /// when the player manually resets the stats pane.
        /// </summary>
        public static int RetriesSinceReset { get; private set; }

        /// <summary>Reset the session retry counter.</summary>
        public static void ResetRetryCount() => RetriesSinceReset = 0;

        /// <summary>
        /// Dev-only synthetic-failure probability [0..1]. When > 0 each
        /// outgoing <see cref="SendAsync"/> / <see cref="StreamLinesAsync"/>
        /// attempt rolls this chance to throw a synthetic
        /// HTTP 429 BEFORE the actual network call. Lets the player exercise
        /// the retry / fallback / rate-limit UI paths without having to
        /// manufacture real outages. Set to 0 to disable. Resets at app
        /// launch (in-memory only — explicit toggle required to re-enable).
        /// </summary>
        public static float DebugFailureSimulationChance = 0f;

        // ════════════════════════════════════════════════════════════════
        // Request
        // ════════════════════════════════════════════════════════════════

        /// <summary>
        /// Mutable request payload. Constructed by per-provider clients,
        /// then handed to SendAsync. Body may be null for GET-style calls;
        /// ContentType defaults to application/json when blank.
        /// </summary>
        public struct Request
        {
            /// <summary>
            /// Passed straight to WebRequest.Create, so it must be an absolute URI. Its scheme
            /// decides which WebRequest subtype is created, and the cast to HttpWebRequest relies
            /// on it being http or https.
            /// </summary>
            public string Url;
            public string Method;          // "POST" / "GET"; defaults to POST when blank
            /// <summary>
            /// Sent as-is. A null or zero-length array sends no request body.
            /// </summary>
            public byte[] Body;            // raw bytes, no implicit encoding
            public string ContentType;     // defaults to "application/json"
            /// <summary>
            /// Copied verbatim into the Authorization header. A null or empty value adds no header.
            /// </summary>
            public string AuthHeader;      // full Authorization header value (e.g. "Bearer sk-...")
            /// <summary>
            /// Only used in log lines and exception text. The logger prints "?" when it is null.
            /// </summary>
            public string Provider;        // for log lines + exception text
            /// <summary>Override the default 3-attempt cap. 0 = default.</summary>
            public int MaxAttemptsOverride;
            /// <summary>Suppress per-attempt Debug.Log (warnings/errors too).</summary>
            public bool SuppressLogs;

            /// <summary>
            /// HttpWebRequest.Timeout (ms) for THIS request. 0 = use
            /// <see cref="AIHttp.DefaultTimeoutMs"/>. Per-provider clients
            /// should set this from the user-configurable value
            /// (e.g. <c>AIStrategyConfig.ResolveProviderTimeoutMs(provider)</c>)
            /// so the player can tune it via the Inspector without recompiling.
            /// Units are ms, not seconds.
            /// </summary>
            public int TimeoutMs;
            /// <summary>
            /// HttpWebRequest.ReadWriteTimeout (ms) for THIS request — governs
            /// blocking reads on the response Stream after the response has
            /// committed. 0 = use <see cref="AIHttp.DefaultReadWriteTimeoutMs"/>.
            /// </summary>
            public int ReadWriteTimeoutMs;

            /// <summary>
            /// Per-attempt <see cref="HttpWebRequest.Timeout"/> overrides, in
            /// milliseconds, indexed by attempt (index 0 = first attempt,
            /// index 1 = first retry, …). Attempts beyond the end of the list
            /// reuse its last entry. When null or EMPTY (default), every
            /// attempt uses <see cref="TimeoutMs"/>. Lets a provider
            /// like OpenAI give the user's slow local Ollama box a long
            /// first-attempt grace while keeping retries snappy. Values <= 0
            /// fall through to <see cref="TimeoutMs"/> for that attempt —
            /// partial overrides (e.g. retries-only) are supported.
            /// </summary>
            public int[] AttemptTimeoutsMs;
        }

        /// <summary>
        /// Resolve the per-attempt timeout (in ms) for the HttpWebRequest
        /// representing attempt N of <paramref name="req"/> (1-indexed).
        /// Returns the per-attempt override when set; otherwise falls back
        /// to the flat <see cref="Request.TimeoutMs"/> or to the package
        /// default if that's also 0.
        /// Public so callers can mirror the same selection.
        /// </summary>
        public static int ResolveTimeoutMsForAttempt(Request req, int attempt)
        {
            // The attempt number is 1-based. The array index is clamped on both ends, so attempt 0
            // or below reads entry 0 and attempts past the end reuse the last entry.
            int[] arr = req.AttemptTimeoutsMs;
            if (arr != null && arr.Length > 0)
            {
                // For example, with {60000, 5000}, attempt 1 gets 60000 and attempts 2 and 3 both
                // land on index 1 and get 5000.
                int idx = Math.Min(Math.Max(attempt, 1) - 1, arr.Length - 1);
                int v = arr[idx];
                // A zero or negative entry does not stop the lookup. It falls through to the flat
                // timeout below.
                if (v > 0) return v;
            }
            // A TimeoutMs of 0 or below falls back to DefaultTimeoutMs (30 000).
            return req.TimeoutMs > 0 ? req.TimeoutMs : DefaultTimeoutMs;
        }

        /// <summary>
        /// Resolve the retry count (max attempts) for this request:
        /// returns <see cref="Request.MaxAttemptsOverride"/> when > 0 else
        /// the transport <see cref="MaxAttempts"/> default.
        /// </summary>
        private static int ResolveMaxAttempts(Request req)
        {
            // A zero or negative override keeps the 3-attempt default. An override of 1 disables
            // retries entirely.
            return req.MaxAttemptsOverride > 0 ? req.MaxAttemptsOverride : MaxAttempts;
        }

        // ════════════════════════════════════════════════════════════════
        // Public entry point
        // ════════════════════════════════════════════════════════════════

        /// <summary>
        /// Perform an HTTPS request, retrying transient failures with
        /// jittered exponential backoff (Retry-After header honoured when
        /// present). Cancellation is cooperative and aborts the in-flight
        /// request rather than just waiting it out.
        ///
        /// Throws AIHttpException on permanent failure (4xx, transport or
        /// server error after the last retry), OperationCanceledException
        /// on cancellation.
        /// </summary>
        public static async Task<string> SendAsync(Request req, CancellationToken ct = default)
        {
            // A single stopwatch covers all attempts and the backoff waits, so each log line shows
            // cumulative time, not per-attempt time.
            var sw = Stopwatch.StartNew();
            AIHttpException lastError = null;
            int maxAttempts = ResolveMaxAttempts(req);

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                // Checked before each attempt, including right after a backoff wait.
                ct.ThrowIfCancellationRequested();

                try
                {
                    // The synthetic 429 is thrown inside the try, so it goes through the same
                    // retry, backoff and logging path as a real one.
                    MaybeInjectFailure(req);
                    string body = await SendAsyncCore(req, attempt, ct);
                    LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, statusCode: 200, error: null);
                    return body;
                }
                catch (Exception ex) when (ct.IsCancellationRequested && !(ex is OperationCanceledException))
                {
                    // Cancellation aborts the HttpWebRequest, and the abort surfaces as a
                    // WebException, usually already wrapped as an AIHttpException. This filter
                    // comes first so such failures end as OperationCanceledException and are never
                    // retried or logged as HTTP errors.
                    throw new OperationCanceledException(ct);
                }
                catch (AIHttpException ex)
                {
                    lastError = ex;
                    // The last attempt and non-retryable statuses skip the wait and fall through
                    // to the final log and rethrow.
                    if (attempt < maxAttempts && ShouldRetry(ex))
                    {
                        // Counted only when a retry is actually scheduled, not for the final
                        // failure.
                        RetriesSinceReset++;
                        var delay = ComputeDelay(attempt, ex);
                        LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, ex.StatusCode, ex, retryDelay: delay);
                        // The token is passed through, so cancelling during backoff ends the call
                        // at once with a TaskCanceledException instead of waiting out the delay.
                        await Task.Delay(delay, ct);
                        continue;
                    }
                    LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, ex.StatusCode, ex, retryDelay: null);
                    // A bare rethrow keeps the original stack trace and exception instance.
                    throw;
                }
            }

            // Loop guard — shouldn't reach here, but defensive.
            throw lastError ?? new AIHttpException(0, null, req.Provider, req.Url, $"{req.Provider} exhausted retries with no captured error");
        }


        /// <summary>
        /// Stream a response line-by-line, dispatching each non-null line to
        /// onLine. onLine returns true to keep streaming, false to stop early
        /// (the response is closed and the task completes normally). Used
        /// for SSE-style streams from local LLM servers (Ollama, llama.cpp).
        /// </summary>
        public static async Task StreamLinesAsync(
            Request req,
            Func<string, bool> onLine,
            CancellationToken ct = default)
        {
            // Rejected up front so a null callback cannot fail only after the request has already
            // been sent.
            if (onLine == null) throw new ArgumentNullException(nameof(onLine));

            var sw        = Stopwatch.StartNew();
            AIHttpException lastError = null;
            int maxAttempts = ResolveMaxAttempts(req);

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                ct.ThrowIfCancellationRequested();

                // Reset at the start of each attempt. It is set before the caller's callback runs,
                // so delivering even a single line rules out any retry.
                bool emitted = false; // suppress retry once we've handed any line to the caller
                try
                {
                    MaybeInjectFailure(req);
                    await StreamLinesAsyncCore(req, attempt,
                        line => { emitted = true; return onLine(line); },
                        ct);
                    LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, statusCode: 200, error: null);
                    return;
                }
                catch (Exception ex) when (ct.IsCancellationRequested && !(ex is OperationCanceledException))
                {
                    // Same cancellation mapping as in SendAsync, so aborted streams are never
                    // retried.
                    throw new OperationCanceledException(ct);
                }
                catch (AIHttpException ex)
                {
                    lastError = ex;
                    // Streams must not retry after content has been delivered —
                    // that would cause the caller to see partial / duplicate
                    // tokens. Pre-stream failures (request build, HTTP 429,
                    // 5xx) get the same retry policy as SendAsync.
                    if (!emitted && attempt < maxAttempts && ShouldRetry(ex))
                    {
                        RetriesSinceReset++;
                        var delay = ComputeDelay(attempt, ex);
                        LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, ex.StatusCode, ex, retryDelay: delay);
                        await Task.Delay(delay, ct);
                        continue;
                    }
                    LogAttempt(req, attempt, maxAttempts, sw.ElapsedMilliseconds, ex.StatusCode, ex, retryDelay: null);
                    throw;
                }
            }

            throw lastError ?? new AIHttpException(0, null, req.Provider, req.Url, $"{req.Provider} exhausted retries with no captured error");
        }

        // ════════════════════════════════════════════════════════════════
        // Single-attempt dispatch
        // ════════════════════════════════════════════════════════════════

        private static async Task<string> SendAsyncCore(Request req, int attempt, CancellationToken ct)
        {
            HttpWebRequest httpRequest;
            CancellationTokenRegistration ctReg = default;
            HttpWebResponse response;

            try
            {
                // Each attempt builds a fresh HttpWebRequest, because a request object cannot be
                // sent twice.
                httpRequest = CreateRequest(req, attempt);
                // The abort hook is registered only once the request exists. It is disposed in the
                // outer finally, so a later cancel cannot abort a request that belongs to a
                // finished attempt.
                ctReg = RegisterAbort(httpRequest, ct);

                await WriteBodyAsync(httpRequest, req, ct);

                response = null;
                try
                {
                    response = await GetResponseAsync(httpRequest, req, ct);
                    // The body is read before the status check so that a non-2xx response that
                    // does not throw still carries its body in the exception.
                    var body = await ReadBodyAsync(response, ct);
                    if (!IsSuccess(response.StatusCode))
                    {
                        throw new AIHttpException(
                            (int)response.StatusCode,
                            body,
                            req.Provider,
                            req.Url,
                            $"{req.Provider} HTTP {(int)response.StatusCode}: {Truncate(body, 200)}",
                            ParseRetryAfter(response));
                    }
                    return body;
                }
                finally
                {
                    response?.Dispose();
                }
            }
            finally
            {
                // Disposing a default registration is allowed, so this runs even when
                // CreateRequest threw first.
                ctReg.Dispose();
            }
        }

        private static async Task StreamLinesAsyncCore(
            Request req,
            int attempt,
            Func<string, bool> onLine,
            CancellationToken ct)
        {
            HttpWebRequest httpRequest = null;
            CancellationTokenRegistration ctReg = default;
            HttpWebResponse response = null;
            Stream responseStream = null;
            StreamReader reader = null;

            try
            {
                httpRequest = CreateRequest(req, attempt);
                ctReg = RegisterAbort(httpRequest, ct);

                await WriteBodyAsync(httpRequest, req, ct);

                response = null;
                try
                {
                    response = await GetResponseAsync(httpRequest, req, ct);
                    if (!IsSuccess(response.StatusCode))
                    {
                        // Surface HTTP error bodies as AIHttpException so the
                        // caller (OllamaClient.SendStream) can decide whether
                        // to retry / wrap in its own payload format.
                        var errBody = await ReadBodyAsync(response, ct);
                        throw new AIHttpException(
                            (int)response.StatusCode,
                            errBody,
                            req.Provider,
                            req.Url,
                            $"{req.Provider} HTTP {(int)response.StatusCode}: {Truncate(errBody, 200)}",
                            ParseRetryAfter(response));
                    }

                    // Reached only for 2xx responses. Error responses were fully read and thrown
                    // above.
                    responseStream = response.GetResponseStream();
                    reader         = new StreamReader(responseStream, Encoding.UTF8);
                    while (true)
                    {
                        ct.ThrowIfCancellationRequested();

                        string line;
                        try
                        {
                            // ReadLine blocks, so it runs on the thread pool. The token passed to
                            // Task.Run only stops a read that has not yet started. A read already
                            // in progress is released by the Abort hook or by ReadWriteTimeout.
                            line = await Task.Run(() => reader.ReadLine(), ct);
                        }
                        catch (Exception readEx) when (readEx is IOException || readEx is WebException)
                        {
                            // Mid-stream socket failure (TCP RST, server idle
                            // disconnect, etc.). Promote to AIHttpException
                            // (StatusCode=0 = transport error) so callers can
                            // classify it as a recoverable transport failure.
                            throw new AIHttpException(
                                statusCode: 0, responseBody: null,
                                provider: req.Provider, endpoint: req.Url,
                                $"{req.Provider} stream read error: {readEx.Message}");
                        }
                        // A null line means the server closed the stream, which counts as normal
                        // completion of the attempt.
                        if (line == null) break;

                        // Checked again after the read so that a line arriving after cancellation
                        // is not handed to the caller.
                        ct.ThrowIfCancellationRequested();
                        // A false return from the caller ends the loop without error. The finally
                        // block below then closes the response.
                        if (!onLine(line)) break;
                    }
                }
                finally
                {
                    // Disposal runs reader first, then stream, then response. Each step tolerates
                    // null, because a failure can leave any of them unset.
                    reader?.Dispose();
                    responseStream?.Dispose();
                    response?.Dispose();
                }
            }
            finally
            {
                ctReg.Dispose();
            }
        }

        // ════════════════════════════════════════════════════════════════
        // Retry + backoff
        // ════════════════════════════════════════════════════════════════

        private static bool ShouldRetry(AIHttpException ex)
        {
            // Transport errors (DNS / connection refused / TCP RST) → retry.
            if (ex.StatusCode == 0) return true;
            // HTTP 429 (rate limit) → retry, honour Retry-After header.
            if (ex.StatusCode == 429) return true;
            // HTTP 5xx (server error / overload) → retry.
            if (ex.StatusCode >= 500 && ex.StatusCode <= 599) return true;
            // Everything else (4xx client errors) → fail fast.
            return false;
        }

        /// <summary>
        /// Jittered exponential backoff. Honours Retry-After (capped at 16 s)
        /// when present. Otherwise: min(500 ms * 2^(attempt-1), 4 s) * (1 ± 25 %).
        /// </summary>
        private static TimeSpan ComputeDelay(int attempt, AIHttpException ex)
        {
            // Retry-After is honoured only on a 429. A 503 carrying the header still uses the
            // exponential schedule.
            if (ex.StatusCode == 429 && ex.RetryAfterSeconds.HasValue)
            {
                // The value is clamped to [0, 16] seconds and is not jittered. For example,
                // Retry-After: 120 waits 16 s, and -5 retries immediately.
                int seconds = Math.Min(Math.Max(0, ex.RetryAfterSeconds.Value), 16);
                return TimeSpan.FromSeconds(seconds);
            }

            // Attempt is the one that just failed. For example, attempt 2 gives min(500 × 2, 4000)
            // = 1000 ms.
            double exp = Math.Min(BaseDelayMs * Math.Pow(2, attempt - 1), MaxDelayMs);
            double jitter;
            lock (_randomLock)
            {
                jitter = ((_random.NextDouble() * 2.0) - 1.0) * JitterFraction; // [-0.25, 0.25]
            }
            // For example, with 1000 ms and jitter +0.1 the wait is 1100 ms. The Max below is a
            // guard, since the factor never goes below 0.75.
            double delayMs = exp * (1.0 + jitter);
            return TimeSpan.FromMilliseconds(Math.Max(0, delayMs));
        }

        private static int? ParseRetryAfter(HttpWebResponse response)
        {
            // Headers may be null on some responses, which is treated the same as a missing
            // header.
            string raw = response.Headers?["Retry-After"];
            if (string.IsNullOrEmpty(raw)) return null;
            // Retry-After can be a delta-seconds integer or an HTTP-date; we
            // only handle the integer form.
            if (int.TryParse(raw, out int seconds)) return seconds;
            // An HTTP-date value or any non-integer text returns null, so the 429 falls back to
            // exponential backoff.
            return null;
        }

        /// <summary>
        /// Dev-side fault injection. Rolls
        /// <see cref="DebugFailureSimulationChance"/> against a uniformly
        /// random [0..1] sample; when the roll lands below the chance,
        /// the request throws a synthetic HTTP 429 (so the player sees the
        /// same retry / fallback / backoff code paths real rate-limit hits
        /// take). The body and message carry a "[simulated]" tag so log
        /// inspection distinguishes it from a real 429.
        /// No-op when chance is 0 (the default).
        /// </summary>
        private static void MaybeInjectFailure(Request req)
        {
            // The default of 0, and any negative value, skips the random roll entirely.
            if (DebugFailureSimulationChance <= 0f) return;
            double roll;
            lock (_randomLock) { roll = _random.NextDouble(); }
            // NextDouble is in [0, 1), so a chance of 1 or more fails every attempt. A chance of
            // 0.3 fails about 30 % of attempts.
            if (roll >= DebugFailureSimulationChance) return;
            throw new AIHttpException(
                statusCode: 429,
                responseBody: "[simulated] fault injection",
                provider: req.Provider,
                endpoint: req.Url,
                message: $"{req.Provider} HTTP 429: [simulated] fault injection (chance={DebugFailureSimulationChance:P0})");
        }

        // ════════════════════════════════════════════════════════════════
        // Logging
        // ════════════════════════════════════════════════════════════════

        private static void LogAttempt(
            Request req,
            int attempt,
            int maxAttempts,
            long elapsedMs,
            int statusCode,
            AIHttpException error,
            TimeSpan? retryDelay = null)
        {
            // This also silences warnings and errors, so the only trace of a suppressed request is
            // the exception.
            if (req.SuppressLogs) return;

            var sb = new StringBuilder(160);
            sb.Append("[AIHttp] ").Append(req.Provider ?? "?")
              .Append(' ').Append(string.IsNullOrEmpty(req.Method) ? "POST" : req.Method)
              .Append(' ').Append(req.Url)
              .Append(" → status=").Append(statusCode)
              .Append(" attempt=").Append(attempt).Append('/').Append(maxAttempts)
              .Append(" elapsed=").Append(elapsedMs).Append("ms");
            if (retryDelay.HasValue)
                sb.Append(" retry_in=").Append((int)retryDelay.Value.TotalMilliseconds).Append("ms");
            // The retry_after hint is printed for any status that carried the header, even though
            // only a 429 acts on it.
            if (error?.RetryAfterSeconds.HasValue == true)
                sb.Append(" retry_after=").Append(error.RetryAfterSeconds.Value).Append('s');
            if (error != null)
                sb.Append(" error=\"").Append(Truncate(error.ResponseBody ?? error.Message, 200)).Append('"');

            var msg = sb.ToString();
            // Final error as Error severity, retryable as Warning, success as Log.
            if (error == null)              Debug.Log(msg);
            else if (retryDelay.HasValue)   Debug.LogWarning(msg);
            else                            Debug.LogError(msg);
        }

        private static string Truncate(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // The result can be max + 1 characters because of the appended ellipsis. Null and
            // empty strings are returned unchanged.
            return s.Length <= max ? s : s.Substring(0, max) + "…";
        }

        // ════════════════════════════════════════════════════════════════
        // Cancellation
        // ════════════════════════════════════════════════════════════════

        private static CancellationTokenRegistration RegisterAbort(HttpWebRequest httpRequest, CancellationToken ct)
        {
            return ct.Register(() =>
            {
                // Abort can fire after the request has completed. The catch keeps any exception
                // from escaping into the code that called Cancel.
                try { httpRequest.Abort(); }
                catch (Exception ex) { Debug.LogWarning($"[AIHttp] Abort on cancel failed: {ex.Message}"); }
            });
        }

        // ════════════════════════════════════════════════════════════════
        // HttpWebRequest helpers
        // ════════════════════════════════════════════════════════════════

        private static HttpWebRequest CreateRequest(Request req, int attempt)
        {
            // A Url that is null or not a valid URI throws here, outside any AIHttpException path,
            // so it is never retried.
            var httpRequest = (HttpWebRequest)WebRequest.Create(req.Url);
            httpRequest.Method      = string.IsNullOrEmpty(req.Method) ? "POST" : req.Method;
            httpRequest.ContentType = string.IsNullOrEmpty(req.ContentType) ? "application/json" : req.ContentType;
            // Per-attempt timeout — honours the optional
            // req.AttemptTimeoutsMs ladder (so a player's local server
            // gets a long first-attempt grace while retries stay
            // snappy). Falls back to req.TimeoutMs / DefaultTimeoutMs in
            // ResolveTimeoutMsForAttempt.
            httpRequest.Timeout = ResolveTimeoutMsForAttempt(req, attempt);
            // This governs blocking reads after headers arrive, including each ReadLine in a
            // stream. A value of 0 or below uses 20 s.
            httpRequest.ReadWriteTimeout = req.ReadWriteTimeoutMs > 0 ? req.ReadWriteTimeoutMs : DefaultReadWriteTimeoutMs;

            if (!string.IsNullOrEmpty(req.AuthHeader))
                httpRequest.Headers["Authorization"] = req.AuthHeader;

            // A zero-length body sets ContentLength to 0, and WriteBodyAsync then sends nothing.
            if (req.Body != null)
                httpRequest.ContentLength = req.Body.Length;

            return httpRequest;
        }

        private static async Task WriteBodyAsync(HttpWebRequest httpRequest, Request req, CancellationToken ct)
        {
            byte[] body = req.Body;
            // Nothing is written for GET-style calls or empty bodies, so GetRequestStream is never
            // opened for them.
            if (body == null || body.Length == 0) return;
            try
            {
                using (Stream requestStream = await Task.Run(() => httpRequest.GetRequestStream(), ct))
                    await Task.Run(() => requestStream.Write(body, 0, body.Length), ct);
                // The write task cannot observe the token while it runs, so cancellation is
                // checked once more after it finishes.
                ct.ThrowIfCancellationRequested();
            }
            catch (System.Net.WebException ex)
            {
                // A send failure has no HTTP status, so it uses status 0 and is retried as a
                // transport error.
                throw new AIHttpException(0, null, req.Provider, req.Url,
                    $"{req.Provider} transport error (request send): {ex.Message}");
            }
        }

        private static async Task<HttpWebResponse> GetResponseAsync(HttpWebRequest httpRequest, Request req, CancellationToken ct)
        {
            try
            {
                // GetResponse throws WebException on non-2xx, and the catch below recovers the
                // status and body from it.
                return (HttpWebResponse)await Task.Run(() => httpRequest.GetResponse(), ct);
            }
            catch (System.Net.WebException ex) when (ex.Response is HttpWebResponse errorResponse)
            {
                // WebException carries the error response on non-2xx statuses.
                // Parse RetryAfter BEFORE we read the body — ReadBodyAsync
                // disposes the response stream, which can invalidate the
                // Headers collection and hide the actual 429.
                var retryAfter = ParseRetryAfter(errorResponse);
                // The status is read before the response is disposed below, as a disposed
                // response no longer gives it.
                int statusCode = (int)errorResponse.StatusCode;
                string body;
                try
                {
                    body = await ReadBodyAsync(errorResponse, ct);
                }
                catch (Exception readEx)
                {
                    // A failed error-body read must not hide the status code. The exception is
                    // still thrown below, with a null body.
                    Debug.LogWarning($"[AIHttp] {req.Provider} error-body read failed ({statusCode}): {readEx.Message}");
                    body = null;
                }
                finally
                {
                    errorResponse.Dispose();
                }
                throw new AIHttpException(
                    statusCode,
                    body,
                    req.Provider,
                    req.Url,
                    $"{req.Provider} HTTP {statusCode}: {Truncate(body, 200)}",
                    retryAfter);
            }
            catch (System.Net.WebException ex)
            {
                // No response at all (DNS, refused connection, timeout, abort) becomes status 0 so
                // that ShouldRetry treats it as transient.
                throw new AIHttpException(0, null, req.Provider, req.Url, $"{req.Provider} transport error: {ex.Message}");
            }
        }

        private static async Task<string> ReadBodyAsync(HttpWebResponse response, CancellationToken ct)
        {
            Stream stream = response.GetResponseStream();
            try
            {
                // A null stream yields a null body, which Truncate and the log line both accept.
                if (stream == null) return null;
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return await Task.Run(() => reader.ReadToEnd(), ct);
            }
            finally
            {
                // The stream is disposed on every path, including when the read throws or is
                // cancelled.
                stream?.Dispose();
            }
        }

        private static bool IsSuccess(HttpStatusCode status)
        {
            int code = (int)status;
            // Only 2xx counts as success, so 3xx responses that are not auto-followed surface as
            // HTTP errors.
            return code >= 200 && code < 300;
        }
    }
}
