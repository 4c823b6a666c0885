// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest and its handlers), written from the
// callers in this repository. Requests are really sent, through HttpClient. A request sent from inside a frame
// finishes on a later frame, on the frame loop's thread, as in the engine; one sent outside the frame loop
// (a test, a worker thread) finishes on the thread that completes it. This machine reaches no host but its own: a
// request to any other host fails as an unreachable host does, without being sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// In this stub a download handler that throws while taking the body, such as a file that
    /// cannot be written, is caught by the catch-all in SendAsync and reported as ConnectionError.
    /// Unity reports that case as DataProcessingError, which this stub never sets.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        /// <summary>
        /// Cookies are off, so no Set-Cookie from one response reaches a later request. Unity keeps
        /// a cookie cache across requests, which its ClearCookieCache empties.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false })
        {
            Timeout = Timeout.InfiniteTimeSpan,
        };

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource _abort;
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(Uri uri) : this(uri?.AbsoluteUri) { }

        public UnityWebRequest(Uri uri, string method) : this(uri?.AbsoluteUri, method) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri { get => string.IsNullOrEmpty(url) ? null : new Uri(url); set => url = value?.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;

        /// <summary>Seconds; 0 means no timeout.</summary>
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name.", nameof(name));
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; a request cannot be sent twice.");
            _operation = new UnityWebRequestAsyncOperation(this);
            _abort = new CancellationTokenSource();
            var onFrameLoop = EngineLoop.InFrame;
            var work = SendAsync(_abort.Token);
            if (onFrameLoop) WebRequestPump.FinishOnFrameLoop(work, _operation);
            else work.ContinueWith(_ => _operation.Complete(), TaskScheduler.Default);
            return _operation;
        }

        public void Abort()
        {
            try { _abort?.Cancel(); }
            catch (ObjectDisposedException) { }
        }

        private async Task SendAsync(CancellationToken abort)
        {
            using var timeoutSource = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort, timeoutSource.Token);
            try
            {
                if (!new Uri(url).IsLoopback)
                {
                    Fail(Result.ConnectionError, "Cannot resolve destination host");
                    return;
                }
                using var message = BuildMessage();
                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler?.Receive(body);
                if ((int)response.StatusCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {(int)response.StatusCode} {response.ReasonPhrase}";
                }
                else
                {
                    result = Result.Success;
                }
            }
            catch (OperationCanceledException) when (abort.IsCancellationRequested)
            {
                Fail(Result.ConnectionError, "Request aborted");
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Fail(Result.ConnectionError, e.InnerException?.Message ?? e.Message);
            }
            catch (Exception e)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            finally
            {
                isDone = true;
            }
        }

        private void Fail(Result kind, string message)
        {
            result = kind;
            error = message;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? kHttpVerbGET : method), url);
            var body = uploadHandler?.data;
            string contentType = null;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                contentType = uploadHandler.contentType;
            }
            foreach (var header in _headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value;
                    continue;
                }
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (message.Content != null)
            {
                message.Content.Headers.Remove("Content-Type");
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
            }
            return message;
        }

        public void Dispose()
        {
            Abort();
            _abort?.Dispose();
            _abort = null;
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        /// <summary>Posts the fields form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = string.Join("&", (formFields ?? new Dictionary<string, string>())
                .Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value ?? string.Empty)));
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        /// <summary>Escapes for a URL (UTF-8; a space becomes '+').</summary>
        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);

        // Requests here share no cookie store (cookies are not kept), so there is nothing to clear.
        public static void ClearCookieCache(Uri uri) { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
    }

    // Hands finished requests back to the frame loop: a hidden behaviour completes them in its Update.
    internal sealed class WebRequestPump : MonoBehaviour
    {
        private static readonly ConcurrentQueue<(Task work, UnityWebRequestAsyncOperation op)> Pending =
            new ConcurrentQueue<(Task, UnityWebRequestAsyncOperation)>();
        private static WebRequestPump _instance;

        internal static void FinishOnFrameLoop(Task work, UnityWebRequestAsyncOperation op)
        {
            if (!_instance)
            {
                var host = new GameObject("UnityWebRequest pump") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(host);
                _instance = host.AddComponent<WebRequestPump>();
            }
            Pending.Enqueue((work, op));
        }

        private void Update()
        {
            for (var n = Pending.Count; n > 0 && Pending.TryDequeue(out var item); n--)
            {
                if (item.work.IsCompleted) item.op.Complete();
                else Pending.Enqueue(item);
            }
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public bool isDone { get; private set; }
        public byte[] data => _data;
        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);

        internal virtual void Receive(byte[] body)
        {
            _data = body;
            isDone = true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;

        public DownloadHandlerFile(string path) { _path = path; }

        /// <summary>
        /// This stub stores the flag but never reads it: an aborted or failed download never
        /// deletes the file. Unity removes the file it created when this is true and the download
        /// is aborted or fails.
        /// </summary>
        public bool removeFileOnAbort { get; set; }

        /// <summary>
        /// This stub writes the file once, after the whole body has been read, and writes it for
        /// 4xx and 5xx responses too. Unity streams the body to the file as it arrives.
        /// </summary>
        internal override void Receive(byte[] body)
        {
            System.IO.File.WriteAllBytes(_path, body);
            base.Receive(body);
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
