/*
 * Initialize replaces any earlier listener, then a background task waits for one request, answers
 * it and passes its URL on. The listener is closed after that one request, whether it succeeded or
 * failed.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Auth.OAuth
{
    /// <summary>
    /// Catches the provider's redirect on this machine: listens once on the redirect URI (a
    /// loopback address), answers the browser, and hands the full redirect URL to the callback.
    /// </summary>
    public static class LoopbackFlow
    {
        private static HttpListener _listener;

        public static void Initialize(string redirectUri, Action<string> callback)
        {
            // Closing the old listener ends its pending wait, which its task handles in the catch
            // below.
            _listener?.Close();
            _listener = new HttpListener();
            // HttpListener prefixes must end with a slash.
            _listener.Prefixes.Add(redirectUri.EndsWith("/") ? redirectUri : redirectUri + "/");
            _listener.Start();

            // The task keeps its own reference, so a later Initialize cannot make it close the new
            // listener.
            HttpListener listener = _listener;
            Task.Run(async () =>
            {
                try
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes("<html><body>You can close this window and return to the app.</body></html>");
                    context.Response.ContentType = "text/html";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    // This runs on a thread-pool thread, not Unity's main thread.
                    callback(context.Request.Url.ToString());
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    Debug.Log($"Loopback sign-in listener stopped: {e.Message}");
                }
                finally
                {
                    listener.Close();
                }
            });
        }
    }
}
