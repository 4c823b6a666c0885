/*
 * Base classes for portal web commands. Subclasses fill in a request in their constructor through
 * SetUpRequestCommonItems. Execute runs ProcessItem synchronously and returns the status of its
 * Result, or a status derived from any exception. TransientFailure covers connection errors,
 * timeouts and most exceptions, while cancellation gives Failure. HandleComplete queues the
 * completion work, where ping responses refresh the validated token, expired tokens are reported
 * to AppSettings and both callbacks then run.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Branding;
using General;
using General.Debugging;
using General.Localization;
using GlobalBehaviours;
using GlobalBehaviours.Debugging;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Globals = General.Globals;

namespace WCF.Commands
{
    public abstract class WebCommandBase
    {
        /// <summary>
        /// Used only when DebugHelper.SimulateSlowInternetConnection is set; it blocks Execute for
        /// ten seconds before the request is sent.
        /// </summary>
        protected static readonly TimeSpan SlowInternetSimulationDelay = TimeSpan.FromSeconds(10);

        public abstract bool ShouldRetry { get; protected set; }

        public abstract bool RetryImmediately { get; protected set; }

        public abstract int MaxImmediateRetries { get; protected set; }

        public abstract Status Execute();

        public abstract void HandleComplete(Status status);

        public string Name => GetType().Name;

        public static void SetUpRequestCommonItemsStatic(WCFRequest request)
        {
            SetUpRequestCommonItemsStatic(request, Global.UserSettings.PlayingUser.ID);
        }

        /// <summary>
        /// Stamps token, installation, application, language, platform, users, session and version
        /// onto the request from global state, so these values reflect when the command was built,
        /// not when it executes.
        /// </summary>
        protected static void SetUpRequestCommonItemsStatic(WCFRequest request, int forUserId)
        {
            request.ApiToken = Globals.Singleton<AppSettings>.Instance.ApiToken;
            request.ForUserId = forUserId;
            request.InstallationId = GetInstallationId();
            // The BraleRix brand maps to RemoteCareToday; every other brand maps to
            // JaltadorMotion.
            request.ValvotixApplication = DebugUtils.Brand == Brand.BraleRix ? ValvotixApplication.RemoteCareToday : ValvotixApplication.JaltadorMotion;
            request.LanguageCode = LanguageSaveData.GetCulture();
            request.Platform = ApplicationValvotix.Platform;
            request.PlayingUserId = Global.UserSettings.PlayingUser.ID;
            request.SessionId = AppSettings.SessionId; 
            request.Version = AppSettings.VersionForPortal;
        }

        public static string GetInstallationId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }

    /// <summary>
    /// Typed command: subclasses build Request, implement ProcessItem to call the service and store
    /// Response, and may subscribe to OnComplete.
    /// </summary>
    public abstract class WebCommand<TReq, TResp> : WebCommandBase where TReq : WCFRequest where TResp : WCFResponse
    {
        public sealed override bool ShouldRetry { get; protected set; }

        public sealed override bool RetryImmediately { get; protected set; }

        public sealed override int MaxImmediateRetries { get; protected set; } = 3;

        protected TReq Request;
        protected TResp Response;

        /// <summary>
        /// Both callbacks run from ProcessOnMainThread, OnComplete first; neither runs when a ping
        /// response arrives for a user who is no longer playing.
        /// </summary>
        public Action<Status, TResp> OnComplete;
        public Action<Status, TResp, TReq> OnCompleteWithReq;

        /// <summary>
        /// Captured from the request during setup, so logs can censor the token and an expiry can
        /// be reported for the token actually sent.
        /// </summary>
        protected string APITokenUsed;

        /// <summary>
        /// Cancelled by CancelIfAsync; an OperationCanceledException thrown during Execute is
        /// mapped to Failure.
        /// </summary>
        protected readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

        private readonly MainThreadTaskQueue _mainThreadTaskQueue = Globals.Singleton<MainThreadTaskQueue>.Instance;
        
        private Stopwatch _attemptStopwatch;

        protected abstract Result ProcessItem();

        public abstract override string ToString();

        /// <summary>
        /// Subclasses can return false to keep ProcessOnMainThread from passing a ping response to
        /// AppSettings.
        /// </summary>
        protected virtual bool ProcessValidatedToken => true;

        public void CancelIfAsync()
        {
            Debug.Log("Cancelling " + Name + " if async");
            CancellationTokenSource.Cancel();
        }

        public override Status Execute()
        {
            // Restarted on every attempt, so the times in success and exception logs cover only
            // this attempt.
            _attemptStopwatch = Stopwatch.StartNew();
            Result result;
            try
            {
                Debug.LogFormat("{0} - Execute", Name);

                if (DebugHelper.SimulateSlowInternetConnection)
                {
                    System.Threading.Thread.Sleep(Convert.ToInt32(SlowInternetSimulationDelay.TotalMilliseconds));
                }
                
                if (Request != null)
                {
                    // Refreshed in UTC on every attempt, so a retried request carries its send
                    // time rather than its build time.
                    Request.LocalTime = DateTime.UtcNow;
                }

                result = ProcessItem();

                // Arguments are numbered out of order: {0} name, {1} result, {2} newline, {3}
                // ToString detail, {4} elapsed seconds to one decimal.
                string logMessage = string.Format("{0} {1} (in {4:0.0}s){2}{3}", Name, result, Environment.NewLine, ToString(), _attemptStopwatch.Elapsed.TotalSeconds);
                
                // Passes the token used for this request to CensorLog before the message is
                // logged.
                logMessage = DebugUtils.CensorLog(logMessage, APITokenUsed);

                if (result.Status == Status.Success)
                {
                    Debug.Log(logMessage);
                }
                else if (result.ErrorCode == WCFResponse.ErrorCodes.VAILDATION_ERROR ||
                    result.ErrorCode == WCFResponse.ErrorCodes.TOKEN_EXPIRED ||
                    (result.Message != null && result.Message.ToLower().Contains("timed out")))
                {
                    // Don't want to log token expiry as error because it causes automation to fail.
                    // Don't want to log timed out as error because it feels like user's internet is bad so that not an error.
                    Debug.LogWarning(logMessage);
                }
                else
                {
                    Debug.LogError(logMessage);
                }
            }
            catch (Cysharp.Threading.Tasks.UnityWebRequestException e)
            {
                // Only a connection error is treated as transient without an error log; other
                // request errors go through the error-logging failure path, which also returns
                // TransientFailure.
                if (e.Result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError)
                {
                    result = GetConnectionErrorResult(e);
                }
                else
                {
                    Debug.LogError($"WebCommmand triggered a request exception that is considered an error with code {e.ResponseCode}");
                    result = GetFailureResult(e);
                }
            }
            catch (Exception e) when (e is NotImplementedException || e is System.ServiceModel.CommunicationException)
            {
                result = GetFailureResult(e);
            }
            catch (Exception e) when (e is System.Threading.ThreadAbortException || e is NullReferenceException)
            {
                // Passes ignoreInEditor, so the summary goes through
                // DebugUtils.LogErrorUnlessEditor instead of Debug.LogError.
                result = GetFailureResult(e, true);
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is the only exception outcome that returns Failure rather than
                // TransientFailure.
                result = GetUserCancelledResult(e);
            }
            catch (TimeoutException e)
            {
                result = GetTimeoutResult(e);
            }
            catch (Exception e)
            {
                result = GetFailureResult(e);
            }

            // Only the status is returned; the response stays in the Response field for
            // HandleComplete.
            return result.Status;
        }

        private Result GetConnectionErrorResult(Exception e)
        {
            Debug.Log(GetExceptionDebugString(e));
            return new Result(Status.TransientFailure);
        }

        private Result GetUserCancelledResult(Exception e)
        {
            Debug.Log(GetExceptionDebugString(e));
            return new Result(Status.Failure);
        }

        private Result GetTimeoutResult(Exception e)
        {
            Debug.LogWarning(GetExceptionDebugString(e));
            return new Result(Status.TransientFailure);
        }

        private Result GetFailureResult(Exception e, bool ignoreInEditor = false)
        {
            string exceptionDebugString = GetExceptionDebugString(e);

            if (ignoreInEditor)
            {
                DebugUtils.LogErrorUnlessEditor(exceptionDebugString);
            }
            else
            {
                Debug.LogError(exceptionDebugString);
            }

            Debug.LogException(e);
            // Whatever the exception, this path logs the summary and the full exception, then
            // returns TransientFailure.
            return new Result(Status.TransientFailure);
        }

        protected void SetUpRequestCommonItems(WCFRequest request)
        {
            SetUpRequestCommonItemsStatic(request);
            // Must be called after the request is assigned its values, because it copies the token
            // that the static setup just wrote.
            APITokenUsed = request.ApiToken;
        }

        protected void SetUpRequestCommonItems(WCFRequest request, int forUserId)
        {
            SetUpRequestCommonItemsStatic(request, forUserId);
            APITokenUsed = request.ApiToken;
        }

        public sealed override void HandleComplete(Status status)
        {
            // Defers completion by enqueuing it on MainThreadTaskQueue; nothing in
            // ProcessOnMainThread runs until that queue processes the entry.
            _mainThreadTaskQueue.Queue.Enqueue(()=> ProcessOnMainThread(status));
        }

        private void ProcessOnMainThread(Status status)
        {
            // Non-null only when the response is a WCFPingResponse, so other commands skip token
            // processing.
            WCFPingResponse validatedTokenResponse = Response as WCFPingResponse;

            if (validatedTokenResponse != null && status == Status.Success && ProcessValidatedToken)
            {
                // The request recorded the playing user at build time. If that user differs now,
                // the response is dropped and neither expiry handling nor callbacks run; the drop
                // is logged plainly when the id is -1 and as a warning otherwise.
                if (Request != null && Request.PlayingUserId != Global.UserSettings.PlayingUser.ID)
                {
                    string msg = $"User changed from {Request.PlayingUserId} to {Global.UserSettings.PlayingUser.ID}, ignoring response";
                    if (Global.UserSettings.PlayingUser.ID == -1)
                    {
                        Debug.Log($"{msg} [logout]");
                        return;
                    }

                    Debug.LogWarning(msg);
                    return;
                }
                
                Globals.Singleton<AppSettings>.Instance.ProcessValidatedToken(validatedTokenResponse, false);
            }

            // Runs for any stored response, even when the status is not Success.
            if (Response as WCFResponse != null && ((WCFResponse)Response).ErrorCode == WCFResponse.ErrorCodes.TOKEN_EXPIRED)
            {
                Globals.Singleton<AppSettings>.Instance.HandleServerTokenExpired(APITokenUsed);
            }

            OnComplete?.Invoke(status, Response);
            OnCompleteWithReq?.Invoke(status, Response, Request);
        }

        private string GetExceptionDebugString(Exception e)
        {
            // {0} newline, {1} name, {2} message, {3} ToString detail, {4} seconds; a stopwatch
            // that was never started leaves the time blank.
            return string.Format("{1} - {2} (after {4:0.0}s){0}Details: {3}", Environment.NewLine, Name, e.Message, ToString(), _attemptStopwatch?.Elapsed.TotalSeconds);
        }

        private string GetExceptionDebugString(WebException webException)
        {
            return string.Format("{1} - {2} (after {6:0.0}s){0}STATUS: {3}{0}RESPONSE:{4}{0}DETAILS: {5}", Environment.NewLine, Name, webException.Message, webException.Status, GetWebExceptionResponse(webException), ToString(), _attemptStopwatch?.Elapsed.TotalSeconds);
        }

        private string GetWebExceptionResponse(WebException webException)
        {
            // Returns an empty string when there is no response, the response's ToString when it
            // has no stream, the body text otherwise, and the exception text if reading fails.
            if (webException.Response == null)
            {
                return string.Empty;
            }

            try
            {
                System.IO.Stream stream = webException.Response.GetResponseStream();
                if (stream == null)
                {
                    return webException.Response.ToString();
                }
                
                using (System.IO.StreamReader responseReader = new System.IO.StreamReader(stream))
                {
                    return responseReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }
    }
}
