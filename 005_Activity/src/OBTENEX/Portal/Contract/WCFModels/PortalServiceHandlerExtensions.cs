/*
 * Turns typed portal requests into blocking JSON calls against the portal service. Each public
 * extension method strips a trailing "Async" from a service method name. It then hands the request
 * to a shared helper that serializes it with DataContractJsonSerializer under a "request" key,
 * posts it, and deserializes the reply into the response type. The HTTP work is enqueued on
 * MainThreadTaskQueue while the calling thread waits on a ManualResetEvent raced against the
 * app-exit handle. Transport failures, timeouts and quitting therefore surface as exceptions on
 * the caller, while parse failures come back as a null response. Posts through the shared helper
 * also emit a PortalCall timing event.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using General;
using General.Debugging;
using General.Globals;
using General.Utilities;
using GlobalBehaviours;
using UnityEngine;

namespace OBTENEX.Portal.Contract.WCFModels
{
    public static class PortalServiceHandlerExtensions
    {
        /// <summary>
        /// Appended to the portal URL to form the service address. Every call then goes through
        /// JsonEndpointURL, which adds a "json" segment, followed by the trimmed method name.
        /// </summary>
        private const string PortalServiceFilename = "Service.svc";

        /// <summary>
        /// Static readonly, so DebugUtils.PortalUrl is read once, when the class is first used. A
        /// value of PortalUrl set after that point is not picked up by any later call.
        /// </summary>
        private static readonly string EndpointURL = UrlUtils.Combine(DebugUtils.PortalUrl, PortalServiceFilename);
        /// <summary>
        /// Each request URL is this address combined with the trimmed method name. For example,
        /// Login posts to the JSONLogin method under this address.
        /// </summary>
        private static readonly string JsonEndpointURL = UrlUtils.Combine(EndpointURL, "json");
        /// <summary>
        /// Off as written. When set to true, ToJSON logs every outgoing body and ParseJSONData logs
        /// every parsed response, both as warnings.
        /// </summary>
        private static readonly bool DebugEnabled = false;

        // Endpoints are flagged slow when their wall-clock request time exceeds
        // these thresholds. Tight on Live, loose on non-Live.
        private static readonly float SlowThreshold = DebugUtils.Environment == DebugUtils.EnvironmentType.Live
            ? 1f : 3f;

        /// <summary>
        /// Every wrapper below has this shape: trim the method name, post the request, and return
        /// the parsed response. That response is null when the reply body is null or can't be
        /// parsed, while transport errors, timeouts and quitting throw instead of returning.
        /// </summary>
        public static WCFUserListResponse GetUserList(this WCFUserListRequest request)
        {
            var a = RemoveAsyncSuffix("JSONGetUserListAsync");
            DoJSONPostRequest<WCFUserListResponse>(a,request, out var output);
            return output;
        }

        public static WCFCreateEditUserResponse CreateUser(this WCFCreateEditUserRequestV3 request)
        {
            var a = RemoveAsyncSuffix("JSONCreateUserAdvancedV3Async");
            DoJSONPostRequest<WCFCreateEditUserResponse>(a,request, out var output);
            return output;
        }

        public static WCFPingResponse AcceptTermsOfUse(this WCFRequest request)
        {
            var a = RemoveAsyncSuffix("JSONAcceptTermsOfUseAsync");
            DoJSONPostRequest<WCFPingResponse>(a,request, out var output);
            return output;
        }

        /// <summary>
        /// Ping alone uses GET with no body. It skips the timing event and the null-response log,
        /// and it drops the success flag from DoJSONGetRequest, so an unparseable reply simply
        /// returns null.
        /// </summary>
        public static WCFResponse Ping()
        {
            var a = RemoveAsyncSuffix("JSONPingAsync");
            DoJSONGetRequest<WCFResponse>(a, out var output);
            return output;
        }

        public static WCFPingResponse ValidateToken(this WCFRequest request)
        {
            var a = RemoveAsyncSuffix("JSONValidateTokenAsync");
            DoJSONPostRequest<WCFPingResponse>(a,request, out var output);
            return output;
        }

        /// <summary>
        /// This name has no "Async" ending, so RemoveAsyncSuffix passes it through unchanged as the
        /// method segment.
        /// </summary>
        public static WCFBrowserExchangeResponse IssueBrowserExchange(this WCFRequest request)
        {
            var a = RemoveAsyncSuffix("JSONIssueBrowserExchange");
            DoJSONPostRequest<WCFBrowserExchangeResponse>(a, request, out var output);
            return output;
        }

        public static WCFCompetitionSnapshotResponse GetCompetitionSnapshot(this WCFRequest request)
        {
            var a = RemoveAsyncSuffix("JSONGetCompetitionSnapshot");
            DoJSONPostRequest<WCFCompetitionSnapshotResponse>(a, request, out var output);
            return output;
        }


        public static WCFCompetitionPlayResponse  PostCompetitionPlay(this WCFCompetitionPlayRequest request)
        {
            var a = RemoveAsyncSuffix("JSONPostCompetitionPlay");
            DoJSONPostRequest<WCFCompetitionPlayResponse>(a, request, out var output);
            return output;
        }


        public static WCFPlayDataResponse SyncPlayData(this WCFPlayDataRequest request)
        {
            var a = RemoveAsyncSuffix("JSONGetPlayDataAsync");
            DoJSONPostRequest<WCFPlayDataResponse>(a, request, out var output);
            return output;
        }

        public static WCFLoginResponse Login(this WCFLoginRequest request)
        {
            var a = RemoveAsyncSuffix("JSONLoginAsync");
            DoJSONPostRequest<WCFLoginResponse>(a, request, out var output);
            return output;
        }
        
        public static WCFFullSignUpResponse FullSignUp(this WCFFullSignUpRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONFullSignUpAsync");
            DoJSONPostRequest<WCFFullSignUpResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFCheckEmailResponse CheckEmail(this WCFCheckEmailRequest request)
        {
            var method = RemoveAsyncSuffix("JSONCheckEmailAsync");
            DoJSONPostRequest<WCFCheckEmailResponse>(method, request, out var output);
            return output;
        }


        public static WCFPingResponse PostHomeResults(this WCFHomeResult request)
        {
            var a = RemoveAsyncSuffix("JSONPostHomeResultsAsync");
            DoJSONPostRequest<WCFPingResponse>(a, request, out var output);
            return output;
        }
        

        public static WCFPingResponse PostExerciseOptions(this WCFSetExerciseOptionsRequest request)
        {
            var method = RemoveAsyncSuffix("JSONSetExerciseOptionsAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse PostPlayingSideAndStanceSetting(this WCFSetPlayingSideAndStanceRequest request)
        {
            var method = RemoveAsyncSuffix("JSONSetPlayingSideAndStanceAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }
        
        public static WCFPingResponse SaveSystemSpecs(this WCFSystemSpecs request)
        {
            var method = RemoveAsyncSuffix("JSONSaveSystemSpecsAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse PostTimeSession(this WCFTimeSession request)
        {
            var endpoint = RemoveAsyncSuffix("JSONPostTimeSessionAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFEnableIndependentAccessResponse EnableIndependentAccess(this WCFEnableIndependentAccessRequestV3 request)
        {
            var endpoint = RemoveAsyncSuffix("JSONEnableIndependentAccessV3Async");
            DoJSONPostRequest<WCFEnableIndependentAccessResponse>(endpoint,request, out var output);
            return output;
        }

        public static WCFPingResponse DeactivateIndependentAccess(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONDeactivateIndependentAccessAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse DeactivateAccount(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONDeactivateAccountAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse ReactivateAccount(this WCFRequest request)
        {
            var method = RemoveAsyncSuffix("JSONReactivateAccountAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse DeleteAccount(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONDeleteAccountAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse ResendInvitation(this WCFResendInvitationRequest request)
        {
            var method = RemoveAsyncSuffix("JSONResendInvitationAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse CancelInvitation(this WCFRequest request)
        {
            var method = RemoveAsyncSuffix("JSONCancelInvitationAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFCreateEditUserResponse EditUser(this WCFCreateEditUserRequestV3 request)
        {
            var endpoint = RemoveAsyncSuffix("JSONEditUserV3Async");
            DoJSONPostRequest<WCFCreateEditUserResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFEditLoginInfoResponse EditLoginInfo(this WCFEditLoginInfoRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONEditLoginInfoAsync");
            DoJSONPostRequest<WCFEditLoginInfoResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFTimeZoneResponse GetTimeZoneList(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetTimeZoneListAsync");
            DoJSONPostRequest<WCFTimeZoneResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFSetNameResponse SetName(this WCFSetNameRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSetNameAsync");
            DoJSONPostRequest<WCFSetNameResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse AppleSubscription(this WCFAppleSubscriptionRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSetupAppleSubscriptionAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFLoginResponse SsoSignIn(this WCFSSOLoginRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSSOLoginAsync");
            DoJSONPostRequest<WCFLoginResponse>(endpoint, request, out var output);
            return output;
        }
        

        /// <summary>
        /// Still a blocking call despite the name. The thread waits for the reply, the cancellation
        /// token or app exit, with no outer wait limit. The 240000 ms becomes a 240-second
        /// UnityWebRequest timeout, and cancelling the token throws OperationCanceledException to
        /// the caller.
        /// </summary>
        public static WCFLoginResponse AsyncSsoSignIn(this WCFSSOLoginRequest request,
            CancellationToken cancellationToken)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetAsyncSSOLoginAsync");
            DoJSONPostRequestAsync<WCFLoginResponse>(endpoint, request, out var output, cancellationToken, 240000); // 4 mins

            return output;
        }

        public static WCFLoginResponse SsoLoginByNonce(this WCFSSOLoginRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetSSOLoginByNonceAsync");
            DoJSONPostRequest<WCFLoginResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse SetLastReview(this WCFSetLastReviewRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSetLastAppleReviewRequestAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse SaveUserData(this WCFUserDataRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSaveUserDataV2Async");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }
        
        public static WCFUserDataResponse LoadUserData(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetUserDataAsync");
            DoJSONPostRequest<WCFUserDataResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse SetPromoCode(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSetPromoCodeAsync");
            DoJSONPostRequest<WCFPingResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse SetAIFeaturePreference(this WCFSetAIFeaturePreferenceRequest request)
        {
            var method = RemoveAsyncSuffix("JSONSetAIFeaturePreferenceAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse SetGettingStartedShown(this WCFSetGettingStartedShownRequest request)
        {
            var method = RemoveAsyncSuffix("JSONSetGettingStartedShownRequestAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFSSOUserVerifyResponse UserVerify(this WCFSSOUserVerifyRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSSOUserVerifyAsync");
            DoJSONPostRequest<WCFSSOUserVerifyResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFTelmeViaMasterPromptResponse GetTelmeViaMasterPrompt(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetTelmeViaMasterPromptAsync");
            DoJSONPostRequest<WCFTelmeViaMasterPromptResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFAIMemoryResponse SetAIMemory(this WCFSetAIMemoryRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONSetAIMemoryAsync");
            DoJSONPostRequest<WCFAIMemoryResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFAIMemoryListResponse GetAIMemories(this WCFRequest request)
        {
            var endpoint = RemoveAsyncSuffix("JSONGetAIMemoriesAsync");
            DoJSONPostRequest<WCFAIMemoryListResponse>(endpoint, request, out var output);
            return output;
        }

        public static WCFPingResponse LogPainData(this WCFLogPainDataRequest request)
        {
            var method = RemoveAsyncSuffix("JSONLogPainDataAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        public static WCFPingResponse LogTelmeViaConversationMessage(this WCFLogConversationMessageRequest request)
        {
            var method = RemoveAsyncSuffix("JSONLogTelmeViaConversationMessageAsync");
            DoJSONPostRequest<WCFPingResponse>(method, request, out var output);
            return output;
        }

        /// <summary>
        /// Calls DoPostRequest directly instead of DoJSONPostRequest, so no PortalCall timing event
        /// and no null-response error are emitted; the elapsed time goes only into the raw-response
        /// log. DoPostRequest throws on transport failure, timeout or quit, so that log runs only
        /// for requests that completed.
        /// </summary>
        public static WCFPainDataResponse GetPainData(this WCFRequest request)
        {
            var action = RemoveAsyncSuffix("JSONGetPainDataAsync");
            var json = ToJSON(request);
            var sw = DateTime.Now;
            var byteArray = DoPostRequest(action, json);
            var elapsed = DateTime.Now - sw;

            // Always log the raw response so we can diagnose connection failures
            var rawResponse = byteArray != null ? Encoding.UTF8.GetString(byteArray) : "(null response)";
            Debug.Log($"[GetPainData] Raw response ({elapsed.TotalSeconds:F2}s):\n{rawResponse}");

            // A parse failure is logged inside TryParseFromJSON and returns null here; the success
            // flag is not checked.
            TryParseFromJSON(byteArray, out WCFPainDataResponse output);
            return output;
        }

        public static WCFPingResponse SyrivioHeartbeat(this WCFRequest request)
        {
            // The service method is JSONRCTHeartbeat; the method segment is taken from this
            // string, not from the wrapper's own name.
            var a = RemoveAsyncSuffix("JSONRCTHeartbeatAsync");
            DoJSONPostRequest<WCFPingResponse>(a, request, out var output);
            return output;
        }


        /// <summary>
        /// T is inferred from the argument's static type, so calls from DoJSONPostRequest build the
        /// serializer for WCFRequest rather than for the derived request class passed in. The
        /// result is a JSON string of the form {"request":{...fields...}}.
        /// </summary>
        static string ToJSON<T>(T toSerialize)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                DataContractJsonSerializer _jsonSerializer = new DataContractJsonSerializer(typeof(T));
                
                using (var writer = JsonReaderWriterFactory.CreateJsonWriter(memoryStream))
                {
                    // The JSON writer needs a top-level element named root, and with type object
                    // that element opens the outer JSON object. WriteObject then writes its own
                    // root member inside it, giving {"root":{...}} before the rename below.
                    writer.WriteStartElement("root");
                    writer.WriteAttributeString("type", "object");
                    _jsonSerializer.WriteObject(writer, toSerialize);
                    writer.WriteEndElement();
                    writer.Flush();

                    memoryStream.Position = 0;
                    
                    // ToArray copies the whole buffer regardless of Position, so the stream can be
                    // closed before the bytes are decoded.
                    var data = memoryStream.ToArray();
                    memoryStream.Close();
                
                    var jsonString = Encoding.UTF8.GetString(data, 0, data.Length);

                    // Only the leading wrapper key is renamed from "root" to "request"; field names
                    // and values are left as they are.
                    const string wrapperKey = "{\"root\":";
                    if (jsonString.StartsWith(wrapperKey, StringComparison.Ordinal))
                        jsonString = "{\"request\":" + jsonString.Substring(wrapperKey.Length);
                    
                    if (DebugEnabled)
                        Debug.LogWarning("DEBUG JSON: " + jsonString);

                    return jsonString;
                }
            }
        }

        /// <summary>
        /// A null byte array yields default and false without any log, unlike the parse errors
        /// caught in the string overload.
        /// </summary>
        static bool TryParseFromJSON<T>(byte[] toDeserialize, out T output)
        {
            if (toDeserialize == null)
            {
                output = default;
                return false;
            }
            // The reply is decoded as UTF-8 before the five-character strip, so that cut counts
            // characters, not bytes.
            return TryParseFromJSON(Encoding.UTF8.GetString(toDeserialize), out output);
        }


        static bool TryParseFromJSON<T>(string toDeserialize, out T output)
        {
            try
            {
                // Drops the first five characters of the reply before parsing. A body shorter than
                // five characters throws here, and exactly five leaves an empty string that
                // ReadObject rejects; both cases are caught below and return false.
                toDeserialize = toDeserialize.Substring(5, toDeserialize.Length-5);

                using (Stream strm = new MemoryStream(Encoding.UTF8.GetBytes(toDeserialize)))
                {
                    strm.Position = 0;
                    
                    DataContractJsonSerializer _jsonSerializer = new DataContractJsonSerializer(typeof(T));

                    // ReadObject throws on malformed JSON or a type mismatch. The catch turns any
                    // such exception into a logged failure with default output, so callers see
                    // null rather than an exception.
                    var parsedData = (T)(_jsonSerializer.ReadObject(strm));
                    strm.Close();
                    
                    output = parsedData;
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                output = default(T);
                return false;
            }
        }


        
        /// <summary>
        /// Timing covers only DoPostRequest, from before the request is queued until the reply
        /// arrives, so queue delay is counted but serialization and parsing are not. If
        /// DoPostRequest throws, no timing event is logged and the exception reaches the wrapper's
        /// caller.
        /// </summary>
        static void DoJSONPostRequest<T>(string endpoint, WCFRequest request, out T output)
        {
            var json = ToJSON(request);
            
            var sw = DateTime.Now;
            var byteArray = DoPostRequest(endpoint, json);
            LogPortalCallTiming(endpoint, DateTime.Now - sw);

            // The response type T is fixed by the wrapper; the request is passed only so that a
            // null result can be logged with its ForUserId.
            output = ParseJSONData<T>(byteArray, request);
        }

        /// <summary>
        /// Emits a PortalCall timing event for this call. Calls slower than
        /// SlowThreshold are logged as warnings.
        /// </summary>
        private static void LogPortalCallTiming(string endpoint, TimeSpan duration)
        {
            // The comparison is strictly greater than. On Live a 1.0 s call is ok, while a 1.2 s
            // call is slow and logged as a warning. Off Live the same 1.2 s call is ok under the 3
            // s threshold.
            bool slow = duration.TotalSeconds > SlowThreshold;
            TelemetryEvent.Timing("PortalCall", endpoint,
                                  (float)duration.TotalSeconds,
                                  slow ? "slow" : "ok")
                          .Log(slow ? LogType.Warning : LogType.Log);
        }


        /// <summary>
        /// Same flow as DoJSONPostRequest, but the wait can be ended by the token and has no outer
        /// limit. timeoutMs is given in milliseconds and is applied to UnityWebRequest only in
        /// whole seconds.
        /// </summary>
        static void DoJSONPostRequestAsync<T>(string endpoint, WCFRequest request, out T output, CancellationToken cancellationToken, int timeoutMs = 0)
        {
            var json = ToJSON(request);
            
            var sw = DateTime.Now;
            var byteArray = DoPostRequestAsync(endpoint, json, cancellationToken, timeoutMs);
            LogPortalCallTiming(endpoint, DateTime.Now - sw);

            output = ParseJSONData<T>(byteArray, request);
        }


        static T ParseJSONData<T>(byte[] jsonResponseData, WCFRequest request)
        {
            TryParseFromJSON(jsonResponseData, out T output);

            // For reference-type responses this catches both a null body and a parse failure; the
            // log does not distinguish the two. It reads request.ForUserId, so request must be
            // non-null here.
            if (output == null)
                Debug.LogError($"Null response for {request.ForUserId}");


            if (DebugEnabled)
                Debug.LogWarning($"DEBUG JSON Response: {output}");

            return output;
        }

        /// <summary>
        /// Returns true only when a non-null body was parsed. No timing event or null-response log
        /// is emitted on this path.
        /// </summary>
        static bool DoJSONGetRequest<T>(string endpoint, out T output)
        {
            var byteArray = DoGetRequest(endpoint);

            return TryParseFromJSON(byteArray, out output);
        }

        // Throw when a portal call is abandoned because the app is quitting, so the
        // caller sees a clear cancellation instead of a null response.
        private static void ThrowAbandonedOnQuit(string endpoint)
        {
            Debug.Log($"Portal call abandoned: {endpoint} — app is quitting");
            throw new OperationCanceledException($"App quitting: {endpoint}");
        }

        /// <summary>
        /// The caller's thread blocks in this method. byteArray and error are written by the
        /// completion callback and read only when the wait returned because done was set.
        /// </summary>
        private static byte[] DoPostRequest(string endpoint, string json)
        {
            byte[] byteArray = null;
            Exception error = null;

            // Race the request against app quit so a blocked caller doesn't
            // wait out the full timeout while the app shuts down.
            var done = new ManualResetEvent(false);

            // UnityWebRequest is a Unity API, so creating and sending it is enqueued on
            // MainThreadTaskQueue rather than run on the caller's thread.
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
                                                       {
                                                           var callUrl = UrlUtils.Combine(JsonEndpointURL, endpoint);
                                                           var request = new UnityEngine.Networking.UnityWebRequest(callUrl, "POST");
                                                           // The 60-second request timeout matches the outer
                                                           // wait below. However, the outer wait starts before
                                                           // the queued work runs, so a slow queue can end the
                                                           // wait with TimeoutException before the request
                                                           // itself times out.
                                                           request.timeout = 60;

                                                           var bodyRaw = Encoding.UTF8.GetBytes(json);
                                                           request.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(bodyRaw);
                                                           request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
                                                           // The body is the UTF-8 encoding of the
                                                           // {"request":...} string built by ToJSON, sent as
                                                           // application/json.
                                                           request.SetRequestHeader("Content-Type", "application/json");

                                                           request.SendWebRequest().completed += _ =>
                                                                                                 {
                                                                                                     try
                                                                                                     {
                                                                                                         // Any result other than Success, such as a
                                                                                                         // connection, protocol or data-processing error,
                                                                                                         // becomes a UnityWebRequestException. It is stored
                                                                                                         // in error and rethrown later on the waiting thread.
                                                                                                         if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                                                                                                             throw new UnityWebRequestException(request);

                                                                                                         byteArray = request.downloadHandler.data;
                                                                                                     }
                                                                                                     catch (Exception e)
                                                                                                     {
                                                                                                         error = e;
                                                                                                     }
                                                                                                     finally
                                                                                                     {
                                                                                                         // Set runs in finally so the waiting thread wakes on
                                                                                                         // both success and failure. The request is disposed
                                                                                                         // only after its data reference has been taken.
                                                                                                         done.Set();
                                                                                                         request.Dispose();
                                                                                                     }
                                                                                                 };
                                                       });

            // WaitAny returns 0 when the reply completed, 1 when the app is exiting, or
            // WaitTimeout after 60 seconds. If both handles are set it returns 0, so a finished
            // reply wins over quitting.
            var idx = WaitHandle.WaitAny(new WaitHandle[] { done, GlobalBehaviour.ExitWaitHandle },
                                         TimeSpan.FromSeconds(60));
            // On timeout the caller gets a TimeoutException naming the method, and the queued
            // request is left to finish on its own.
            if (idx == WaitHandle.WaitTimeout) throw new TimeoutException($"Request timed out for endpoint: {endpoint}");
            // Index 1 is the exit handle. ThrowAbandonedOnQuit always throws, so nothing after
            // this line runs once the app is quitting.
            if (idx == 1) ThrowAbandonedOnQuit(endpoint);

            // Rethrows the exception captured by the callback on the caller's thread, so transport
            // failures reach the wrapper's caller.
            if (error != null)
                throw error;

            return byteArray;
        }


        private static byte[] DoPostRequestAsync(string endpoint, string json, CancellationToken cancellationToken, int timeoutMs)
        {
            byte[] byteArray = null;
            Exception error = null;
            var done = new ManualResetEvent(false);

            var callUrl = UrlUtils.Combine(JsonEndpointURL, endpoint);
            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
                                                       {
                                                           var request = new UnityEngine.Networking.UnityWebRequest(callUrl, "POST");

                                                           var bodyRaw = Encoding.UTF8.GetBytes(json);
                                                           request.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(bodyRaw);
                                                           request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
                                                           request.SetRequestHeader("Content-Type", "application/json");
                                                           // This is integer division to seconds: 240000 gives
                                                           // 240. The default 0, or any value under 1000, gives
                                                           // 0, which UnityWebRequest treats as no timeout.
                                                           request.timeout = timeoutMs / 1000;

                                                           request.SendWebRequest().completed += _ =>
                                                                                                 {
                                                                                                     try
                                                                                                     {
                                                                                                         if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                                                                                                             throw new UnityWebRequestException(request);

                                                                                                         byteArray = request.downloadHandler.data;
                                                                                                     }
                                                                                                     catch (Exception e)
                                                                                                     {
                                                                                                         error = e;
                                                                                                     }
                                                                                                     finally
                                                                                                     {
                                                                                                         done.Set();
                                                                                                         request.Dispose();
                                                                                                     }
                                                                                                 };
                                                       });

            // There is no timeout on this wait. It returns 0 on reply, 1 on cancellation and 2 on
            // app exit. Quit is checked first, but WaitAny reports only the lowest set index, so a
            // completed reply is used even if the token was also cancelled.
            var idx = WaitHandle.WaitAny(new WaitHandle[] { done, cancellationToken.WaitHandle, GlobalBehaviour.ExitWaitHandle });
            if (idx == 2) ThrowAbandonedOnQuit(endpoint);
            if (idx == 1) throw new OperationCanceledException("Cancelled", cancellationToken);

            if (error != null)
                throw error;

            return byteArray;
        }


        /// <summary>
        /// The GET variant, used only by Ping. It sends no body or Content-Type header; otherwise
        /// it shares the queue, the 60-second timeouts and the wait outcomes of DoPostRequest.
        /// </summary>
        private static byte[] DoGetRequest(string endpoint)
        {
            var callUrl = UrlUtils.Combine(JsonEndpointURL, endpoint);

            byte[] byteArray = null;
            Exception error = null;
            var done = new ManualResetEvent(false);

            Singleton<MainThreadTaskQueue>.Instance.Queue.Enqueue(() =>
                                                       {
                                                           // UnityWebRequest.Get supplies its own download
                                                           // handler, so only the timeout is set here.
                                                           var request = UnityEngine.Networking.UnityWebRequest.Get(callUrl);
                                                           request.timeout = 60;

                                                           request.SendWebRequest().completed += _ =>
                                                                                                 {
                                                                                                     try
                                                                                                     {
                                                                                                         if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                                                                                                             throw new UnityWebRequestException(request);

                                                                                                         byteArray = request.downloadHandler.data;
                                                                                                     }
                                                                                                     catch (Exception e)
                                                                                                     {
                                                                                                         error = e;
                                                                                                     }
                                                                                                     finally
                                                                                                     {
                                                                                                         done.Set();
                                                                                                         request.Dispose();
                                                                                                     }
                                                                                                 };
                                                       });

            var idx = WaitHandle.WaitAny(new WaitHandle[] { done, GlobalBehaviour.ExitWaitHandle }, TimeSpan.FromSeconds(60));
            if (idx == WaitHandle.WaitTimeout) throw new TimeoutException($"Request timed out for endpoint: {endpoint}");
            if (idx == 1) ThrowAbandonedOnQuit(endpoint);

            if (error != null)
                throw error;

            return byteArray;
        }

        /// <summary>
        /// Matches the ending ordinally and case-insensitively, then cuts at the last occurrence.
        /// "JSONGetAsyncSSOLoginAsync" becomes "JSONGetAsyncSSOLogin", keeping the inner "Async",
        /// while "JSONGetCompetitionSnapshot" is returned unchanged.
        /// </summary>
        static string RemoveAsyncSuffix(string methodName)
        {
            if(methodName.EndsWith("Async", StringComparison.OrdinalIgnoreCase))
                methodName = methodName.Substring(0, methodName.LastIndexOf("Async", StringComparison.OrdinalIgnoreCase));
            
            return methodName;
        }
    }
}
