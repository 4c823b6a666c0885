/*
 * Forwards log messages to a Loggly ingest endpoint as JSON, one POST at a time and in order. Send
 * appends to a queue capped at 10000 entries and starts a coroutine unless one is already running.
 * The coroutine posts the head message, removes it only on success, and backs off and retries on
 * failure. When the queue is empty it clears its handle, so the next Send starts a new pass. The
 * target URI is fixed in Awake and prefers a proxy path under the portal URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using General.Utilities;
using Newtonsoft.Json;
using UnityEngine.Networking;
using UnityEngine;

namespace General.Debugging
{
    public class LogglyLogger : RemoteLogger
    {
        private const string LogglyIngestPath = "inputs/YOUR_LOGGLY_CUSTOMER_TOKEN/tag/telmevia/";
        private const string DirectLogglyUrl =
            "https://logs-01.loggly.com/inputs/YOUR_LOGGLY_CUSTOMER_TOKEN/tag/telmevia/";
        // Exponential backoff bounds for retrying failed POSTs.
        private const float InitialRetryDelay = 1f;
        /// <summary>
        /// Delays double from one second up to this cap: 1, 2, 4, 8, 16, 32, then 60 for every
        /// later failure in the same run.
        /// </summary>
        private const float MaxRetryDelay = 60f;

        /// <summary>
        /// The head of the queue is the next message to post; it stays in place until a POST
        /// succeeds.
        /// </summary>
        private readonly Queue<LogMessage> _messageQueue = new Queue<LogMessage>();
        private Coroutine _sendCoroutine;

        // Resolved once at Awake from the portal URL, which proxies
        // POST <portal>/logglyproxy/... to Loggly. Falls back to the direct
        // ingest URL when the portal URL is not available.
        private Uri _logglyUri;

        protected void Awake()
        {
            _logglyUri = ResolveLogglyUri();
            // Only the scheme and authority are logged, so the ingest path is not printed.
            Debug.Log($"[LogglyLogger] Loggly URL = {_logglyUri.GetLeftPart(UriPartial.Authority)}");
        }

        private static Uri ResolveLogglyUri()
        {
            try
            {
                var portalUrl = DebugUtils.PortalUrl;
                // Falls through to the direct URL when the portal URL is empty or carries the
                // not-specified marker. Exceptions while reading PortalUrl or building the URI,
                // such as an unlisted brand, also end in the catch and use the direct URL.
                if (!string.IsNullOrEmpty(portalUrl)
                    && !portalUrl.Contains("portal_url_not_specified"))
                {
                    return new Uri(UrlUtils.Combine(portalUrl, "logglyproxy/" + LogglyIngestPath));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[LogglyLogger] Failed to derive proxy URL, falling back to direct ingest: {e}");
            }

            return new Uri(DirectLogglyUrl);
        }

        protected void OnDestroy()
        {
            // Starts one more pass if messages remain and no pass is running.
            if (_messageQueue.Count > 0 && _sendCoroutine == null)
            {
                _sendCoroutine = StartCoroutine(SendCoroutine());
            }
        }

        public override void Send(LogMessage message)
        {
            AddToQueue(message);
            if (_sendCoroutine == null)
            {
                _sendCoroutine = StartCoroutine(SendCoroutine());
            }
        }

        private void AddToQueue(LogMessage message)
        {
            _messageQueue.Enqueue(message);
            // Once the queue passes 10000 entries, the oldest message is dropped, which bounds
            // memory while the endpoint is unreachable.
            if (_messageQueue.Count > 10000)
            {
                _messageQueue.Dequeue();
            }
        }

        private IEnumerator SendCoroutine()
        {
            float retryDelay = InitialRetryDelay;
            bool hasLoggedFailure = false;
            while (_messageQueue.Count > 0)
            {
                var message = _messageQueue.Peek();

                // Context entries are copied first, so the Message and LogType keys written after
                // them win over any context key with the same name. Telemetry goes under one
                // nested key.
                var jsonDictionary = new Dictionary<string, object>(message.Context.Count + 3);
                foreach (var pair in message.Context)
                {
                    jsonDictionary[pair.Key] = pair.Value;
                }
                jsonDictionary[nameof(message.Message)] = message.Message;
                jsonDictionary["LogType"] = message.Type.ToString();
                if (message.Telemetry != null)
                {
                    jsonDictionary[LogMessage.TelemetryKey] = message.Telemetry;
                }

                var json = JsonConvert.SerializeObject(jsonDictionary);
                var rawJsonData = Encoding.UTF8.GetBytes(json);

                // Clear cookies for the ingest URL so each POST goes out without them.
                UnityWebRequest.ClearCookieCache(_logglyUri);

                using (UnityWebRequest webRequest = new UnityWebRequest(_logglyUri, "POST"))
                {
                    webRequest.uploadHandler = new UploadHandlerRaw(rawJsonData);
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    webRequest.SetRequestHeader("Content-Type", "application/json");
                    yield return webRequest.SendWebRequest();

                    if (webRequest.result == UnityWebRequest.Result.Success)
                    {
                        // Success removes the posted message, resets the backoff and re-arms the
                        // once-per-failure-run warning.
                        _messageQueue.Dequeue();
                        retryDelay = InitialRetryDelay;
                        hasLoggedFailure = false;
                    }
                    else
                    {
                        // Surface the HTTP status and a truncated response body
                        // once per run of failures, locally only.
                        if (!hasLoggedFailure)
                        {
                            var responseText = webRequest.downloadHandler?.text;
                            // Bodies longer than 256 characters are cut to 256 and an ellipsis is
                            // added.
                            if (!string.IsNullOrEmpty(responseText) && responseText.Length > 256)
                            {
                                responseText = responseText.Substring(0, 256) + "…";
                            }
                            // The warning goes through LogWarningLocally. Its prefix makes
                            // RemoteLoggerManager drop it, so failure reports are not queued here
                            // and do not fail again.
                            LogWarningLocally(
                                $"[LogglyLogger] POST failed: HTTP {webRequest.responseCode} " +
                                $"({webRequest.error}); body: {responseText}");
                            hasLoggedFailure = true;
                        }
                        // The failed message stays at the head, so after the wait the loop posts
                        // it again.
                        yield return new WaitForSecondsRealtime(retryDelay);
                        retryDelay = Mathf.Min(retryDelay * 2f, MaxRetryDelay);
                    }
                }
            }

            // Cleared only once the queue is empty, which is what lets Send start a new coroutine.
            _sendCoroutine = null;
        }
    }
}
