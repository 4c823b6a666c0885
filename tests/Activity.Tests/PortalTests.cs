using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Auth.DeepLinking;
using Auth.MicrosoftAuth;
using BrowserApp;
using General;
using General.Globals;
using General.PlayHistory;
using GlobalBehaviours;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WCF;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The portal client: how replies become command outcomes, when a failed call is tried again, the launcher's
    /// arguments the portal URL comes from, and the Microsoft sign-in's id token.
    /// </summary>
    public class PortalTests
    {
        /// <summary>
        /// The last row shows that a true Success wins over any error code. Among failed replies,
        /// only MAINTENANCE is transient, so a caller may try again later; AUTHENTICATION and
        /// TOKEN_EXPIRED are final failures.
        /// </summary>
        [Theory]
        [InlineData(true, WCFResponse.ErrorCodes.NONE, Status.Success)]
        [InlineData(false, WCFResponse.ErrorCodes.MAINTENANCE, Status.TransientFailure)]
        [InlineData(false, WCFResponse.ErrorCodes.AUTHENTICATION, Status.Failure)]
        [InlineData(false, WCFResponse.ErrorCodes.TOKEN_EXPIRED, Status.Failure)]
        [InlineData(true, WCFResponse.ErrorCodes.MAINTENANCE, Status.Success)]
        public void A_reply_becomes_a_command_status_by_success_then_error_code(bool success, WCFResponse.ErrorCodes code, Status expected)
        {
            // The reply's error code and message are carried onto the result unchanged, whatever
            // status they map to.
            var result = new Result(new WCFLoginResponse { Success = success, ErrorCode = code, Message = "m" });

            Assert.Equal(expected, result.Status);
            Assert.Equal(code, result.ErrorCode);
            Assert.Equal("m", result.Message);
        }

        [Fact]
        public void No_reply_is_a_plain_failure_with_the_error_code()
        {
            // A missing reply is read as a final Failure, not a transient one, and it takes the
            // ERROR code because there is no reply code to copy.
            var result = new Result((WCFResponse)null);

            Assert.Equal(Status.Failure, result.Status);
            Assert.Equal(WCFResponse.ErrorCodes.ERROR, result.ErrorCode);
        }

        [Fact]
        public void A_login_is_in_maintenance_by_its_error_code_or_its_own_response_code()
        {
            // Either field alone is enough to mark maintenance: the login response code or the
            // shared error code.
            Assert.True(new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance }.IsMaintenance());
            Assert.True(new WCFLoginResponse { ErrorCode = WCFResponse.ErrorCodes.MAINTENANCE }.IsMaintenance());
            Assert.False(new WCFLoginResponse { ResponseCode = LoginResponseCodes.InvalidUsernamePassword }.IsMaintenance());
            // IsMaintenance can be called on a null reference, so it is an extension method that
            // guards against null and returns false.
            Assert.False(((WCFLoginResponse)null).IsMaintenance());

            // A sign-up reply reports maintenance through its nested login response; with no
            // nested response it reports false.
            var signUp = new WCFFullSignUpResponse { LoginResponse = new WCFLoginResponse { ResponseCode = LoginResponseCodes.Maintenance } };
            Assert.True(signUp.IsMaintenance());
            Assert.False(new WCFFullSignUpResponse().IsMaintenance());
        }

        [Fact]
        public void Retries_back_off_to_five_seconds_and_run_out_after_29()
        {
            // The loop below drives the provider the way a caller does: it reads the current wait,
            // then advances, until HasRetryRemaining turns false.
            var retries = new RetryTimeProvider();
            var waits = new System.Collections.Generic.List<float>();
            while (retries.HasRetryRemaining())
            {
                waits.Add(retries.GetRetryTime());
                retries.GoToNextRetryTime();
            }

            // Worked out from the waits: five rising waits of .5, 1, 2, 3 and 4 seconds come
            // first. They are followed by 24 waits capped at 5 seconds, which makes 29 in all,
            // summing to 10.5 + 120 = 130.5.
            Assert.Equal(29, waits.Count);
            Assert.Equal(new[] { .5f, 1, 2, 3, 4, 5 }, waits.GetRange(0, 6));
            Assert.Equal(130.5f, waits.Sum());
            // Once the retries are used up, the provider falls back to its long wait instead of
            // the 5 second cap.
            Assert.Equal(RetryTimeProvider.LongRetryTime, retries.GetRetryTime());
        }

        [Fact]
        public void The_launcher_arguments_give_the_portal_url_the_version_and_the_deep_link()
        {
            // Five entries, the program name first, and -version given twice so that the test can
            // check which one is kept.
            var (args, errors) = Launch("Game.exe", "-portalurl=http://localhost:5000/", "-version=2.3.4",
                "-deeplink=com.jaltador.telmevia://oauth2/microsoft?code=1", "-version=9.9.9");

            // A plain-http localhost URL raises no protocol error here, as the empty error list
            // shows.
            Assert.False(args.MissingPortalUrl);
            Assert.Equal("http://localhost:5000/", args.PortalEnvironmentURL);
            // The first of a repeated switch counts.
            Assert.Equal("2.3.4", args.ProductVersion);
            // The deep link is kept whole, query included, for the sign-in flow to route later.
            Assert.Equal("com.jaltador.telmevia://oauth2/microsoft?code=1", args.DeepLink);
            Assert.Empty(errors);
        }

        /// <summary>
        /// In the second row the http URL is still used even though a protocol error is logged.
        /// Only two entries are present, so the length check also fires, and the version is still
        /// missing.
        /// </summary>
        [Theory]
        [InlineData("", "https://portal_url_not_specified/", "Missing command line arguments|PortalURL argument is missing|Version argument is missing")]
        [InlineData("Game.exe -portalurl=http://portal.test/", "http://portal.test/", "Unexpected command line argument length: 2|Protocol requirement not met for URL: http://portal.test/|Version argument is missing")]
        public void Missing_or_short_launcher_arguments_are_logged_and_a_placeholder_stands_in(string commandLine, string url, string expectedErrors)
        {
            // Splitting the empty string gives no entries at all, the case where the launcher
            // passed nothing.
            var (args, errors) = Launch(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));

            Assert.Equal(url, args.PortalEnvironmentURL);
            // MissingPortalUrl depends only on the -portalurl= switch being absent. The
            // placeholder URL stands in when it is missing, so later code always has a URL to use.
            Assert.Equal(!commandLine.Contains("-portalurl="), args.MissingPortalUrl);
            Assert.Equal("MissingVersion", args.ProductVersion);
            Assert.Null(args.DeepLink);
            // Each expected message is matched as a prefix, because the logged errors may carry
            // more text after it.
            foreach (var expected in expectedErrors.Split('|'))
                Assert.Contains(errors, e => e.StartsWith(expected));
        }

        /// <summary>
        /// The parser reads the process's own command line, as the launcher gives it; here it is set for the one
        /// parse (the game's own parser was made when this assembly loaded) and its errors on this thread kept.
        /// </summary>
        private static (StartupArgsParser args, List<string> errors) Launch(params string[] commandLine)
        {
            // Environment keeps the process command line in this private static field. It is
            // swapped in for the parse and put back in finally, so later tests and the runtime see
            // the real command line again.
            var field = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
            var before = field.GetValue(null);
            var errors = new List<string>();
            var thread = Thread.CurrentThread;
            // Only errors logged on this thread during the constructor are kept, so messages from
            // other threads running at the same time do not leak into the list.
            Application.LogCallback keep = (message, _, type) =>
            {
                if (type == LogType.Error && Thread.CurrentThread == thread) errors.Add(message);
            };
            field.SetValue(null, commandLine);
            Application.logMessageReceived += keep;
            try
            {
                return (new StartupArgsParser(), errors);
            }
            finally
            {
                Application.logMessageReceived -= keep;
                field.SetValue(null, before);
            }
        }

        [Fact]
        public void An_unpaid_account_is_not_premium_and_a_trial_only_until_it_expires()
        {
            // A default details object has no subscription type, so it is neither premium nor
            // subscribed.
            Assert.False(new InAppPurchase.SubscriptionDetails().IsPremium);
            // An active status alone is not enough: with the Default type the account does not
            // count as subscribed.
            Assert.False(new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.Default, Status = PaidSubscriptionStatus.Active }.IsSubscribed);

            // The trial expiry is compared against local time, so a minute in the past is already
            // expired.
            var expired = new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.FreeTrial, ValidTrialExpiry = true, TrialExpiry = System.DateTime.Now.AddMinutes(-1) };
            var running = new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.FreeTrial, ValidTrialExpiry = true, TrialExpiry = System.DateTime.Now.AddDays(1) };
            Assert.False(expired.IsPremium);
            Assert.True(running.IsPremium);
            // A running trial gives premium access but is not a subscription.
            Assert.False(running.IsSubscribed);

            Assert.True(new InAppPurchase.SubscriptionDetails { Type = ActiveSubscriptionType.Paid }.IsPremium);
            Assert.True(InAppPurchase.SubscriptionDetails.UnlimitedSubscription.IsSubscribed);
        }
    }

    /// <summary>
    /// PortalService's queues as the game uses them, against the portal stand-in; a call the stand-in should not
    /// answer is taken by a listener of this test's own (see <see cref="Intercept"/>).
    /// </summary>
    [Collection("Engine")]
    public class PortalServiceTests : IDisposable
    {
        private static (Status status, T response) Call<T>(Action<Action<Status, T>> send) => PortalStandInForTests.Call(send);

        private static bool RunUntil(Func<bool> done) => PortalStandInForTests.RunUntil(done);

        public PortalServiceTests() => PortalStandInForTests.StartGame();

        public void Dispose()
        {
            // The signed-in user lives in settings that outlast the test, so it is cleared before
            // the next test builds on them.
            Singleton<AppSettings>.Instance.ClearLoggedInUser();
            EngineLoop.Reset();
        }

        [Fact]
        public void A_pain_rating_logged_while_offline_stays_on_disk_and_is_sent_after_a_restart()
        {
            var (account, login) = SignIn();
            var queue = new PortalFileManager();
            queue.Initialize();
            // Files already in the queue folder are noted so the one file this call adds can be
            // told apart.
            var before = Directory.GetFiles(queue.FileQueueDir);
            var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var sentence = "my back hurts " + Guid.NewGuid();

            string sent;
            var failed = false;
            // The queue logs a line with " (after " once a send attempt has failed. The threaded
            // log event is used because the queue may log off the main thread.
            Application.LogCallback attempt = (message, _, _) => failed |= message.StartsWith("LogPainDataCommand - ") && message.Contains(" (after ");
            Application.logMessageReceivedThreaded += attempt;
            // A null answer makes the interceptor break the connection, as if the device were
            // offline.
            using (var offline = new Intercept("JSONLogPainData", 0, null))
            {
                Singleton<PortalService>.Instance.LogPainData(7, "back", when, sentence);
                Assert.True(RunUntil(() => failed), "the queue never tried to send");
                // Exactly one attempt reaches the portal before the rating is left on disk.
                sent = offline.Bodies.Single();
            }
            Application.logMessageReceivedThreaded -= attempt;

            var file = Assert.Single(Directory.GetFiles(queue.FileQueueDir).Except(before));
            Assert.EndsWith(PortalFileManager.LogPainFileExtension, file);
            Assert.Empty(account.PainLogs);
            // The request as the models name it, in the envelope the portal reads.
            Assert.StartsWith("{\"request\":{\"__type\":\"WCFLogPainDataRequest:#OBTENEX.Portal.Contract.WCFModels\"", sent);
            Assert.Contains($"\"ApiToken\":\"{login.Token}\"", sent);
            // The WCF JSON date is milliseconds since the Unix epoch: 2024-05-06 07:08:09 UTC is
            // 1714979289 seconds, which gives the 1714979289000 seen here.
            Assert.Contains("\"PainData\":{\"DateTimeUTC\":\"\\/Date(1714979289000)\\/\",\"PainArea\":\"back\",\"PainLevel\":7,\"SpokenSentence\":\"" + sentence + "\"}", sent);

            // The game starts again with the signed-in account its settings keep; the file queue reads the folder.
            PortalStandInForTests.StartGame();
            // Restarting clears the running services, so the saved token is put back as the login
            // flow would.
            Restore(login);
            // Reading the singleton creates the service, and with it the file queue that picks up
            // the saved file.
            _ = Singleton<PortalService>.Instance;
            Assert.True(RunUntil(() => account.PainLogs.Any(p => p.SpokenSentence == sentence) && !File.Exists(file)), "the saved rating was not sent");
            Assert.Equal(7, account.PainLogs.Single().PainLevel);
        }

        [Theory]
        [InlineData(false, 1)]
        // An SSO sign-in is tried again at once, one time.
        [InlineData(true, 2)]
        public void A_sign_in_that_cannot_reach_the_portal_fails_as_transient_with_no_reply(bool sso, int attempts)
        {
            var portal = Singleton<PortalService>.Instance;
            using var offline = new Intercept(sso ? "JSONSSOLogin" : "JSONLogin", 0, null);

            var (status, response) = Call<WCFLoginResponse>(done =>
            {
                if (sso) portal.SsoSignIn(LoginMode.GoogleSSO, "id-token", "nonce", "Ann", "Lee", (s, r, _) => done(s, r));
                else portal.Login("someone@example.test", "pass-word", done);
            });

            Assert.Equal(Status.TransientFailure, status);
            Assert.Null(response);
            // An online-only call is not kept for later.
            EngineLoop.RunFrames(30);
            Assert.Equal(attempts, offline.Bodies.Count);
        }

        /// <summary>
        /// The first row has error code 0, and the login reads as Success even though Success is
        /// false. The next two rows fail as transient or final by their error code. HTTP 500 and a
        /// body that is not JSON both give TransientFailure with no reply at all.
        /// </summary>
        [Theory]
        [InlineData(200, "{\"d\":{\"ErrorCode\":0,\"Message\":\"Back at noon\",\"Success\":false,\"ResponseCode\":4}}", Status.Success, WCFResponse.ErrorCodes.NONE)]
        [InlineData(200, "{\"d\":{\"ErrorCode\":8,\"Message\":\"Back at noon\",\"Success\":false,\"ResponseCode\":1}}", Status.TransientFailure, WCFResponse.ErrorCodes.MAINTENANCE)]
        [InlineData(200, "{\"d\":{\"ErrorCode\":1,\"Message\":\"Back at noon\",\"Success\":false,\"ResponseCode\":1}}", Status.Failure, WCFResponse.ErrorCodes.ERROR)]
        [InlineData(500, "{}", Status.TransientFailure, null)]
        [InlineData(200, "oops", Status.TransientFailure, null)]
        public void A_login_reply_becomes_the_status_the_login_screen_reads(int httpStatus, string reply, Status expected, WCFResponse.ErrorCodes? code)
        {
            // Each reply is wrapped in the "d" member, the shape a WCF JSON endpoint answers with.
            using var portal = new Intercept("JSONLogin", httpStatus, reply);

            var (status, response) = Call<WCFLoginResponse>(done => Singleton<PortalService>.Instance.Login("Someone@example.test", "pass word", done));

            Assert.Equal(expected, status);
            Assert.Equal(code, response?.ErrorCode);
            if (response != null)
            {
                Assert.Equal("Back at noon", response.Message);
                // A reply in maintenance is shown as such whatever its status.
                Assert.Equal(code != WCFResponse.ErrorCodes.ERROR, response.IsMaintenance());
            }
            // The username keeps its capital letter and the password its space: both are sent
            // exactly as they were entered.
            Assert.Contains("\"Password\":\"pass word\"", portal.Bodies.Single());
            Assert.Contains("\"UsernameOrEmail\":\"Someone@example.test\"", portal.Bodies.Single());
        }

        [Fact]
        public void A_login_sends_the_password_as_typed_where_it_holds_the_word_root()
        {
            using var portal = new Intercept("JSONLogin", 200, "{\"d\":{\"ErrorCode\":1,\"Message\":\"Back at noon\",\"Success\":false,\"ResponseCode\":1}}");

            Call<WCFLoginResponse>(done => Singleton<PortalService>.Instance.Login("someone@example.test", "beetroot 42", done));

            // The body is the request object wrapped in a "request" member, as in the pain-data
            // call.
            Assert.StartsWith("{\"request\":", portal.Bodies.Single());
            Assert.Contains("\"Password\":\"beetroot 42\"", portal.Bodies.Single());
        }

        [Fact]
        public void A_token_the_portal_calls_expired_is_dropped_though_the_device_clock_still_trusts_it()
        {
            var accounts = PortalStandInForTests.Portal.Accounts;
            // The short lifetime applies only to the token issued by this sign-in. It is restored
            // in finally so accounts made later get a day again.
            accounts.TokenLifetime = TimeSpan.FromMilliseconds(300);
            WCFLoginResponse login;
            try { (_, login) = SignIn(); }
            finally { accounts.TokenLifetime = TimeSpan.FromDays(1); }
            var settings = Singleton<AppSettings>.Instance;
            // The device's own record says the token is good for a day, so only the portal's
            // answer can find it expired.
            settings.ApiTokenExpiry = DateTime.UtcNow.AddDays(1);
            // Sleeping 400 ms takes the token past its 300 ms lifetime at the portal.
            Thread.Sleep(400);

            var (status, response) = Call<WCFUserDataResponse>(done => Singleton<PortalService>.Instance.LoadUserDataCommand(done));

            Assert.Equal(Status.Failure, status);
            Assert.Equal(WCFResponse.ErrorCodes.TOKEN_EXPIRED, response.ErrorCode);
            // After the TOKEN_EXPIRED reply the token no longer counts as valid, though its value
            // is left in settings.
            Assert.False(settings.HasValidApiToken);
            Assert.Equal(login.Token, settings.ApiToken);
        }

        [Fact]
        public void A_microsoft_sign_in_sends_its_pkce_challenge_and_reports_the_refusal_the_launcher_hands_on()
        {
            var opened = new ConcurrentQueue<string>();
            Application.LogCallback browser = (message, _, _) =>
            {
                // The browser launch is seen only as this log line; 21 is the length of the
                // "Application.OpenURL: " prefix, so what remains is the authorize URL.
                if (message.StartsWith("Application.OpenURL: ")) opened.Enqueue(message.Substring(21));
            };
            using var router = new DeepLinkRouter();
            // Any link from the startup arguments is consumed first, so it cannot be taken as the
            // sign-in's reply.
            router.ConsumeStartupUrl();
            var settings = ScriptableObject.CreateInstance<MicrosoftAuthSettings>();
            settings.ManualCancellation = true;
            var auth = new MicrosoftAuth(router, settings);
            (bool success, string error)? result = null;
            Application.logMessageReceived += browser;
            try { auth.SignIn((success, error, _) => result = (success, error)); }
            finally { Application.logMessageReceived -= browser; }

            var query = HttpUtility.ParseQueryString(new Uri(Assert.Single(opened)).Query);
            var verifier = (string)typeof(MicrosoftAuth).GetField("_codeVerifier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(auth);
            // The verifier is 43 characters of the base64url alphabet, the shortest length PKCE
            // allows.
            Assert.Matches("^[A-Za-z0-9_-]{43}$", verifier);
            Assert.Equal("S256", query["code_challenge_method"]);
            // This recomputes the S256 challenge: SHA-256 of the ASCII verifier, base64url-encoded
            // with the padding removed. The sent challenge must match it exactly.
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Assert.Equal(challenge, query["code_challenge"]);

            // A second launch hands the link it was opened with to the running game over the launcher's pipe; the test
            // stands in for the launcher's end and offers the link until the game has it.
            var link = $"com.jaltador.telmevia://oauth2/microsoft?state={query["state"]}&error=access_denied&error_description=The+user+said+no";
            bool Answered()
            {
                if (result != null) return true;
                // Each attempt opens a new pipe and waits 200 ms for the game to connect. It then
                // writes the link and returns false, so the loop keeps pumping frames until the
                // callback sets result.
                using var pipe = new NamedPipeServerStream("TelmeViaCommunicatorOutgoingPipe", PipeDirection.Out);
                if (!pipe.WaitForConnectionAsync().Wait(TimeSpan.FromMilliseconds(200))) return false;
                using var writer = new StreamWriter(pipe);
                writer.WriteLine(link);
                return false;
            }

            using (LauncherPipes.Pause())
                Assert.True(RunUntil(Answered), "the sign-in never answered");
            // The error and its description are joined with ": ", and the '+' signs in the
            // description are decoded as spaces.
            Assert.Equal((false, "access_denied: The user said no"), result.Value);
        }

        private static (PortalServer.PortalAccounts.Account account, WCFLoginResponse login) SignIn()
        {
            var email = $"portal-{Guid.NewGuid():N}@example.test";
            var account = PortalStandInForTests.Portal.Accounts.Add(email, "pass-word");
            var (status, login) = Call<WCFLoginResponse>(done => Singleton<PortalService>.Instance.Login(email, "pass-word", done));
            Assert.Equal(Status.Success, status);
            Restore(login);
            return (account, login);
        }

        /// <summary>What the game's login flow keeps of a sign-in.</summary>
        private static void Restore(WCFLoginResponse login)
        {
            var settings = Singleton<AppSettings>.Instance;
            settings.ApiToken = login.Token;
            // The token is stored before the reply is processed, in the same order the login flow
            // uses.
            settings.ProcessValidatedToken(login);
        }

        /// <summary>
        /// Answers one portal operation in the stand-in's place: its prefix on the stand-in's port is the longer, so
        /// it wins, and every other call still reaches the stand-in. No answer drops the connection, as when the
        /// portal can't be reached.
        /// </summary>
        private sealed class Intercept : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public ConcurrentQueue<string> Bodies { get; } = new ConcurrentQueue<string>();

            public Intercept(string operation, int statusCode, string answer)
            {
                _listener.Prefixes.Add($"{PortalStandInForTests.Portal.Url}Service.svc/json/{operation}/");
                _listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // Closing the listener makes GetContextAsync throw, which ends the loop.
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        // Each request body is recorded before any answer is sent, including on a
                        // broken connection, so tests can count attempts. The queue is concurrent
                        // because this task adds to it while the test reads it.
                        using (var body = new StreamReader(context.Request.InputStream))
                            Bodies.Enqueue(body.ReadToEnd());
                        if (answer == null)
                        {
                            // The connection breaks off in the middle of the reply.
                            context.Response.ContentLength64 = 64;
                            context.Response.OutputStream.Write(new byte[1], 0, 1);
                            context.Response.Abort();
                            continue;
                        }
                        context.Response.StatusCode = statusCode;
                        var bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }
    }
}
