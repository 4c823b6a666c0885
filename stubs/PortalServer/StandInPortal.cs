// Stand-in for the game's portal server (the web service the game signs in to and saves to), which can't be had
// here. Written from the game's calls (OBTENEX/Portal/Contract/WCFModels/PortalServiceHandlerExtensions.cs and the
// commands in WCF/Commands/), not from the real service.
//
// It listens on loopback only, on the port it is given. The game posts to
//     <portal url>/Service.svc/json/<operation>      body {"request":{...}}, the model as DataContractJsonSerializer
//                                                    writes it (with a "__type" hint when it is a derived request)
// and pings with a GET of <portal url>/Service.svc/json/JSONPing. The game drops the first five characters of every
// reply before it parses it, so each answer is the response model wrapped as {"d":<model>}.
// The portal also forwards log posts to the logging service: the launcher's log appender and the game's remote logger
// post their lines to <portal url>/logglyproxy/inputs/<key>/tag/<tag>/. Here each posted line is printed to the
// console with its tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using OBTENEX.Portal.Contract.WCFModels;

namespace PortalServer
{
    public sealed class StandInPortal : IDisposable
    {
        private const string JsonPath = "/Service.svc/json/";
        private static readonly Regex LogPath = new Regex("^/logglyproxy/inputs/[^/]+/tag/([^/]+)/?$", RegexOptions.IgnoreCase);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, (Type responseType, Func<WCFRequest, WCFResponse> handle)> _operations;
        private Thread _thread;

        public PortalAccounts Accounts { get; }
        public int Port { get; }

        /// <summary>The portal URL to hand the game (its -portalurl= startup argument).</summary>
        public string Url => $"http://localhost:{Port}/";

        public StandInPortal(int port, PortalAccounts accounts = null)
        {
            Port = port;
            Accounts = accounts ?? new PortalAccounts();
            _operations = Accounts.Operations();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public StandInPortal Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "StandInPortal" };
            _thread.Start();
            return this;
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var operation = path.StartsWith(JsonPath, StringComparison.OrdinalIgnoreCase) ? path.Substring(JsonPath.Length) : null;
                if (operation == "JSONPing" && context.Request.HttpMethod == "GET")
                {
                    Send(response, Serialize(typeof(WCFResponse), new WCFResponse { Success = true }));
                }
                else if (operation != null && context.Request.HttpMethod == "POST" && _operations.TryGetValue(operation, out var op))
                {
                    WCFRequest request;
                    using (var body = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        request = ReadRequest(body.ReadToEnd());
                    byte[] answer;
                    // One call at a time: the answer is built and serialised under the accounts' lock.
                    lock (Accounts)
                        answer = Serialize(op.responseType, request == null
                            ? Error(op.responseType, WCFResponse.ErrorCodes.INVALID_REQUEST, "The request could not be read.")
                            : op.handle(request));
                    Send(response, answer);
                }
                else if (LogPath.Match(path) is { Success: true } log && context.Request.HttpMethod == "POST")
                {
                    string lines;
                    using (var body = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        lines = body.ReadToEnd();
                    // One write for the whole post, so that posts made at once don't mix their lines.
                    Console.Write(string.Concat(lines.Split('\n').Select(line => $"[{log.Groups[1].Value}] {line.TrimEnd('\r')}{Environment.NewLine}")));
                    Send(response, Encoding.UTF8.GetBytes("{\"response\":\"ok\"}"));
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandInPortal: " + e);
                // A stand-in stopped mid-answer has already closed the response.
                try { response.StatusCode = 500; } catch (ObjectDisposedException) { }
            }
            finally
            {
                response.Close();
            }
        }

        [DataContract(Namespace = "")]
        private sealed class Envelope
        {
            [DataMember(Name = "request")] public WCFRequest Request { get; set; }
        }

        /// <summary>The "__type" hint names the derived request; the contract's known types resolve it.</summary>
        public static WCFRequest ReadRequest(string json)
        {
            try
            {
                using var stream = new MemoryStream(Encoding.UTF8.GetBytes(json));
                return ((Envelope)new DataContractJsonSerializer(typeof(Envelope)).ReadObject(stream))?.Request;
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        private static byte[] Serialize(Type type, WCFResponse model)
        {
            using var stream = new MemoryStream();
            var head = Encoding.UTF8.GetBytes("{\"d\":");
            stream.Write(head, 0, head.Length);
            new DataContractJsonSerializer(type).WriteObject(stream, model);
            stream.WriteByte((byte)'}');
            return stream.ToArray();
        }

        private static void Send(HttpListenerResponse response, byte[] body)
        {
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        internal static WCFResponse Error(Type type, WCFResponse.ErrorCodes code, string message)
        {
            var response = (WCFResponse)Activator.CreateInstance(type);
            response.Success = false;
            response.ErrorCode = code;
            response.Message = message;
            return response;
        }
    }
}
