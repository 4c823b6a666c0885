/*
 * Front door for portal server traffic: most public methods wrap their arguments in a command
 * object, attach the caller's callback and add it to _onlineOnlyQueue. The Queue* methods,
 * LogPainData and SetAIMemory instead pass plain values to _fileQueue, and GetTelmeViaMasterPrompt
 * alone uses _backgroundQueue. All three queues run their work through one shared
 * PortalCommandExecutor. Start builds the two status indicators, sets certificate checking, queues
 * an initial ping and then starts the queue threads; OnDestroy stops them.
 */
using General.Configuration;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using General.Globals;
using OBTENEX.Portal.Contract.WCFModels;
using OBTENEX.Portal.Lib;
using UnityEngine;
using WCF.Commands;
using WCF.QueueItems;
using Debug = UnityEngine.Debug;

namespace WCF
{
    public class PortalService : Singleton<PortalService>, IPortalServiceValvotix
    {
        /// <summary>
        /// Receives the Queue* records, LogPainData and SetAIMemory as plain values rather than
        /// command objects, and is paired with the upload indicator in StartThreads.
        /// </summary>
        private readonly PortalFileQueue _fileQueue = new PortalFileQueue();
        /// <summary>
        /// Carries almost every command built in this class; StartThreads pairs it with the
        /// download indicator.
        /// </summary>
        private readonly PortalOnlineOnlyQueue _onlineOnlyQueue = new PortalOnlineOnlyQueue();
        /// <summary>
        /// Same type as _onlineOnlyQueue but a separate instance, started with no indicator; only
        /// GetTelmeViaMasterPrompt adds to it.
        /// </summary>
        private readonly PortalOnlineOnlyQueue _backgroundQueue = new PortalOnlineOnlyQueue();
        /// <summary>
        /// One executor instance is shared by all three queues in StartThreads.
        /// </summary>
        private readonly PortalCommandExecutor _commandExecutor = new PortalCommandExecutor();

        /// <summary>
        /// Conversation-log message ids whose latest send failed.
        /// </summary>
        public System.Collections.Generic.HashSet<Guid> StaleConversationMessageIds { get; } = new System.Collections.Generic.HashSet<Guid>();

        /// <summary>
        /// Both indicators stay null until InitializeUI runs in Start, and StartThreads hands them
        /// to the queues, so that call order matters.
        /// </summary>
        private PortalServiceIndicator _getIndicator;
        private PortalServiceIndicator _fileQueueIndicator;

        #region MonoBehaviour

        protected override void Start()
        {
            base.Start();

            // Must run before StartThreads, which passes the indicator fields this fills to the
            // queues; run later, the queues would receive null.
            InitializeUI();

            // The handler accepts a server certificate only when there are no SSL policy errors.
            // ServicePointManager's callback is static and process-wide, and += adds one more
            // handler each time Start runs.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // Queued before the worker threads are started; OnInitialPing only logs the outcome.
            Ping(OnInitialPing);

            StartThreads();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the three worker threads that StartThreads began, after the base class has
            // torn down.
            StopThreads();
        }

        #endregion

        private void OnInitialPing(Status status, WCFResponse response)
        {
            // The && means response is read only when status is Success, so a failed call without
            // a response object still reaches the warning branch.
            if(status == Status.Success && response.Success)
            {
                Debug.LogFormat("Ping Success = {0}", response.Success);
            }
            else
            {
                Debug.LogWarning("Offline when app started?");
            }
        }

        #region Command Queueing

        public void QueueResult(Jaltador.Serializable.HomeResult result)
        {
            _fileQueue.QueueResult(result);
            // Besides the file queue, the same result is converted with ToWCF and handed straight
            // to the analytics manager in this call.
            Singleton<General.JaltadorAnalytics.AnalyticsManager>.Instance.SendPlaySessionEvent(result.ToWCF());
        }

        public void QueueTimeSession(DateTime startTime, DateTime endTime, string sceneName, int loggedInUserId)
        {
            _fileQueue.QueueTimeSession(startTime, endTime, sceneName, loggedInUserId);
        }

        public void QueueSystemSpecs(SystemSpecs specs)
        {
            _fileQueue.QueueSystemSpecs(specs);
        }

        /// <summary>
        /// The callback receives the command's status and the raw WCFResponse.
        /// </summary>
        public void Ping(Action<Status, WCFResponse> onComplete)
        {
            var cmd = new PingCommand();
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Online counterpart of QueueSetPlayingSideAndStanceSetting's LowRomEnabled branch: it
        /// sends side, stance and both ranges of motion as a command and reports through the
        /// callback instead of writing to the file queue.
        /// </summary>
        public void SetExerciseOptions(SimpleSide playingSide, OBTENEX.Portal.Lib.SimpleStance stance, SimpleRangeOfMotion rangeOfMotionLeft, SimpleRangeOfMotion rangeOfMotionRight, Action<Status, WCFPingResponse> onComplete)
        {
            var cmd = new SetExerciseOptionsOnlineCommand(playingSide, stance, rangeOfMotionLeft, rangeOfMotionRight);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void SetPlayingSideAndStanceSetting(SimpleSide playingSide, OBTENEX.Portal.Lib.SimpleStance stance, Action<Status, WCFPingResponse> onComplete)
        {
            var cmd = new SetPlayingSideAndStanceOnlineCommand(playingSide, stance);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Chooses what to queue from the debug flag: with DebugUtils.LowRomEnabled the full
        /// exercise options including rom are queued, otherwise only arm side and stance, and rom
        /// is ignored.
        /// </summary>
        public void QueueSetPlayingSideAndStanceSetting(General.Globals.Side armSide, General.Globals.SimpleStance stance, RangeOfMotionContainer rom)
        {
            if(General.Debugging.DebugUtils.LowRomEnabled)
                _fileQueue.QueueExerciseOptions(armSide, stance, rom);
            else
                _fileQueue.QueuePlayingSideAndStanceSettings(armSide, stance);
        }

        public void QueueSetAIFeaturePreference(AIFeaturePreference preference)
        {
            _fileQueue.QueueSetAIFeaturePreference(preference);
        }

        /// <summary>
        /// Sends through the online queue with no callback; QueueAcceptTermsOfUse below records the
        /// same acceptance in the file queue instead.
        /// </summary>
        public void AcceptTermsOfUse()
        {
            var cmd = new AcceptTermsOfUseCommand();
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void QueueAcceptTermsOfUse()
        {
            _fileQueue.QueueAcceptTermsOfUse();
        }

        public void Login(
            string email,
            string password,
            Action<Status, WCFLoginResponse> onComplete)
        {
            Debug.Log("LoginAttempt " + email);
            var cmd = new LoginCommand(email, password);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void SignUp(
            string email,
            string password,
            string confirmationPassword,
            Action<Status, WCFFullSignUpResponse> onComplete)
        {
            Debug.Log("SignupAttempt " + email);
            var cmd = new SignUpCommand(email, password, confirmationPassword);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void CheckEmail(
            string email,
            Action<Status, WCFCheckEmailResponse> onComplete)
        {
            Debug.Log("CheckEmail " + email);
            var cmd = new CheckEmailCommand(email);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Subscribes to OnCompleteWithReq rather than OnComplete, so the callback also receives
        /// the WCFSSOLoginRequest; ForceSsoSignUp takes such a request back to try again as a
        /// sign-up.
        /// </summary>
        public void SsoSignIn(
            LoginMode loginMode,
            string idToken,
            string nonce,
            string firstName,
            string lastName,
            Action<Status, WCFLoginResponse, WCFSSOLoginRequest> onComplete)
        {
            var cmd = new SsoSignInCommand(loginMode, idToken, nonce, firstName, lastName);
            cmd.OnCompleteWithReq += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void ForceSsoSignUp(
            WCFSSOLoginRequest request,
            Action<Status, WCFLoginResponse, WCFSSOLoginRequest> onComplete)
        {
            // Mutates the caller's request object in place before reusing it, so the flag stays
            // set on that object after this call.
            request.ContinueToSignUp = true;
            var cmd = new SsoSignInCommand(request);
            cmd.OnCompleteWithReq += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// The only method here that returns its command, so the caller keeps a handle on the
        /// queued login.
        /// </summary>
        public AsyncSsoLoginCommand AsyncSsoLogin(
            LoginMode loginMode,
            string nonce,
            Action<Status, WCFLoginResponse, WCFSSOLoginRequest> onComplete)
        {
            var cmd = new AsyncSsoLoginCommand(loginMode, nonce);
            cmd.OnCompleteWithReq += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
            return cmd;
        }

        public void SsoLoginByNonce(
            LoginMode loginMode,
            string nonce,
            Action<Status, WCFLoginResponse, WCFSSOLoginRequest> onComplete)
        {
            var cmd = new SsoLoginByNonceCommand(loginMode, nonce);
            cmd.OnCompleteWithReq += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }
        public void ValidateApiToken()
        {
            var cmd = new ValidateApiTokenCommand();
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Both callbacks go to the command's constructor instead of an event subscription.
        /// </summary>
        public void IssueBrowserExchange(
            System.Action<string> onToken,
            System.Action onFailure)
        {
            var cmd = new IssueBrowserExchangeCommand(onToken, onFailure);
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Like IssueBrowserExchange, this and PostCompetitionPlay pass the callback into the
        /// command's constructor rather than subscribing to OnComplete.
        /// </summary>
        public void GetCompetitionSnapshot(Action<Status, WCFCompetitionSnapshotResponse> onComplete)
        {
            _onlineOnlyQueue.AddCommand(new GetCompetitionSnapshotCommand(onComplete));
        }

        public void PostCompetitionPlay(WCFCompetitionPlayRequest request, Action<Status, WCFCompetitionPlayResponse> onComplete)
        {
            _onlineOnlyQueue.AddCommand(new PostCompetitionPlayCommand(request, onComplete));
        }

        /// <summary>
        /// isChainedRequest is handed to the command unchanged and defaults to false.
        /// </summary>
        public void SyncPlayData(bool isChainedRequest = false)
        {
            var cmd = new SyncPlayDataCommand(isChainedRequest);
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// The null check means callers without a callback subscribe nothing; the command is queued
        /// either way.
        /// </summary>
        public void GetUserList(WCFUserListRequest.UserListFilterBy filter, Action<Status, WCFUserListResponse> onComplete = null)
        {
            var cmd = new GetUserListCommand(filter);
            if (onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// forUserId defaults to -1 and is given to the command as is; CreateUser's userID has the
        /// same default.
        /// </summary>
        public void EditUser(EditUserParams userParams, Action<Status, WCFCreateEditUserResponse> onComplete = null, 
            int forUserId = -1)
        {
            var cmd = new GetEditUserCommand(forUserId, userParams);
            if (onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void CreateUser(CreateUserParams userParams, Action<Status, WCFCreateEditUserResponse> onComplete = null, int userID = -1)
        {
            var cmd = new GetCreateUserCommand(userID, userParams);
            if (onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void EnableIndependentAccess(
            string email,
            int patientId,
            int assessmentFrequency,
            bool initialAssessmentRequired,
            General.Globals.SimpleStance stance,
            General.Globals.Side side,
            Action<Status, WCFEnableIndependentAccessResponse> onComplete = null)
        {
            // The constructor takes initialAssessmentRequired before assessmentFrequency, the
            // reverse of this method's parameter order, and stance and side are converted with
            // ToWcf first.
            var cmd = new EnableIndependentAccessCommand(
                email,
                patientId,
                initialAssessmentRequired,
                assessmentFrequency,
                stance.ToWcf(),
                side.ToWcf());
            // There is no null check here, unlike GetUserList; adding a null delegate leaves the
            // subscribers unchanged.
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// From here through CancelInvitationCommand each wrapper follows one pattern: build a
        /// command for the given id, subscribe the optional callback, queue it online.
        /// </summary>
        public void DeactivateIndependentAccess(int patientId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new DeactivateIndependentAccessCommand(patientId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void ReactivateAccountCommand(int patientId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new ReactivateAccountCommand(patientId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void DeactivateAccountCommand(int patientId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new DeactivateAccountCommand(patientId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void DeleteAccountCommand(int userId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new DeleteAccountCommand(userId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void ResendInvitationCommand(int userId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new ResendInvitationCommand(userId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }
    
        public void CancelInvitationCommand(int userId, Action<Status, WCFPingResponse> onComplete = null)
        {
            var cmd = new CancelInvitationCommand(userId);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Both passwords go to the command unchanged; nothing here compares newPassword with
        /// newPasswordConfirm.
        /// </summary>
        public void EditLoginInfoCommand(int userId, string newPassword, string newPasswordConfirm, 
            Action<Status, WCFEditLoginInfoResponse> onComplete = null)
        {
            var cmd = new EditLoginInfoCommand(userId, newPassword, newPasswordConfirm);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void GetTimeZoneList(Action<Status, WCFTimeZoneResponse> onComplete)
        {
            var cmd = new GetTimeZoneListCommand();
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void SetName(string firstName, string lastName, string referralSource, string promoCode, Action<Status, WCFSetNameResponse> onComplete)
        {
            var cmd = new SetNameCommand(firstName, lastName, referralSource, promoCode);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Takes no callback, so the caller gets no report of the outcome.
        /// </summary>
        public void AppleSubscriptionCommand(PaidSubscriptionStatus status, PaidSubscriptionPlan plan, DateTime renewalDate, string transactionId, bool isInitialPurchase, DiscountCode discountCode)
        {
            var cmd = new AppleSubscriptionCommand(status, plan, renewalDate, transactionId, isInitialPurchase, discountCode);
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void SetLastReviewCommand()
        {
            var cmd = new SetLastReviewCommand();
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void SaveUserDataCommand(General.Save.UserSaveData userSaveData, DateTime lastModifiedUtc, 
            Action<Status, WCFPingResponse> onComplete)
        {
            var cmd = new SaveUserDataCommand(userSaveData, lastModifiedUtc);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void LoadUserDataCommand(Action<Status, WCFUserDataResponse> onComplete)
        {
            var cmd = new LoadUserDataCommand();
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void PromoCodeCommand(string promoCode, Action<Status, WCFPingResponse> onComplete)
        {
            var cmd = new PromoCodeCommand(promoCode);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        public void UserVerifyCommand(string code, Action<Status, WCFSSOUserVerifyResponse> onComplete)
        {
            var cmd = new UserVerifyCommand(code);
            cmd.OnComplete += onComplete;
            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Has no Queue prefix, yet writes to the file queue, not the online one.
        /// </summary>
        public void LogPainData(int painLevel, string painArea, DateTime dateTimeUtc, string spokenSentence)
        {
            _fileQueue.QueueLogPainData(painLevel, painArea, dateTimeUtc, spokenSentence);
        }

        /// <summary>
        /// Same optional-callback guard as GetUserList.
        /// </summary>
        public void GetPainData(Action<Status, WCFPainDataResponse> onComplete = null)
        {
            var cmd = new GetPainDataCommand();
            if(onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        #region AI Agent Context

        /// <summary>
        /// Adds to _backgroundQueue, the only method that does; skipAuth is passed to the command
        /// untouched.
        /// </summary>
        public void GetTelmeViaMasterPrompt(Action<Status, WCFTelmeViaMasterPromptResponse> onComplete = null, bool skipAuth = false)
        {
            var cmd = new GetTelmeViaMasterPromptCommand(skipAuth);
            if(onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _backgroundQueue.AddCommand(cmd);
        }

        public void LogTelmeViaConversationMessage(
            Guid id,
            string content,
            bool isAgent,
            DateTime timestampUtc,
            int? masterPromptId = null,
            string agentId = null,
            string flaggedByUser = null,
            string[] memoryIds = null,
            ConversationLogDiagnostics? diagnostics = null,
            Action<Status, WCFPingResponse> onComplete = null)
        {
            // All optional metadata is forwarded as given; id is a caller-supplied Guid, the same
            // type as the entries in StaleConversationMessageIds.
            var cmd = new LogTelmeViaConversationMessageCommand(
                id, content, isAgent, timestampUtc, masterPromptId, agentId, flaggedByUser, memoryIds, diagnostics);
            if(onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        /// <summary>
        /// Written to the file queue, unlike GetAIMemories below, which reads through the online
        /// queue.
        /// </summary>
        public void SetAIMemory(int slotId, string memoryId, string data)
        {
            _fileQueue.QueueSetAIMemory(slotId, memoryId, data);
        }

        public void GetAIMemories(Action<Status, WCFAIMemoryListResponse> onComplete)
        {
            var cmd = new GetAIMemoriesCommand();
            if(onComplete != null)
            {
                cmd.OnComplete += onComplete;
            }

            _onlineOnlyQueue.AddCommand(cmd);
        }

        #endregion

        #region SYRIVIO heartbeat & educator webview

        /// <summary>
        /// No callback is attached, so the heartbeat's result is not reported back.
        /// </summary>
        public void SyrivioHeartbeat()
        {
            var cmd = new SyrivioHeartbeatCommand();
            _onlineOnlyQueue.AddCommand(cmd);
        }

        #endregion

        public void SetGettingStartedShown()
        {
            var cmd = new SetGettingStartedShownCommand();
            _onlineOnlyQueue.AddCommand(cmd);
        }

        #endregion

        #region Threads

        /// <summary>
        /// The online queue reports through the download indicator and the file queue through the
        /// upload indicator; the background queue gets null and so has no indicator.
        /// </summary>
        private void StartThreads()
        {
            _onlineOnlyQueue.InitializeAndStartThread(_commandExecutor, _getIndicator);
            _backgroundQueue.InitializeAndStartThread(_commandExecutor, null);
            _fileQueue.InitializeAndStartThread(_commandExecutor, _fileQueueIndicator);
        }

        /// <summary>
        /// Called from OnDestroy; stops the queues in the order they were started.
        /// </summary>
        private void StopThreads()
        {
            _onlineOnlyQueue.StopThread();
            _backgroundQueue.StopThread();
            _fileQueue.StopThread();
        }

        #endregion

        private void InitializeUI()
        {
            // Loads the indicator prefab by its resource-list key.
            var prefab = ResourceList.Load<PortalServiceIndicator>(ResourceList.Prefab.Prefabs_UI_PortalServiceIndicator);

            // Unity assertions are compiled out of builds without UNITY_ASSERTIONS, so in such
            // builds a missing prefab shows up as an exception at Instantiate instead.
            UnityEngine.Assertions.Assert.IsNotNull(prefab, "PortalServiceIndicator not found!");

            // Two copies of one prefab, parented to this object without keeping world position, so
            // they are destroyed along with it.
            var getGui = Instantiate(prefab, transform, false);
            var fileGui = Instantiate(prefab, transform, false);

            _getIndicator = getGui.GetComponent<PortalServiceIndicator>();
            _fileQueueIndicator = fileGui.GetComponent<PortalServiceIndicator>();

            // Icon only affects the Sending state, choosing _imageSendingDown or _imageSendingUp.
            _getIndicator.Icon = PortalServiceIndicator.IconType.Download;
            _fileQueueIndicator.Icon = PortalServiceIndicator.IconType.Upload;

            // Only the upload indicator is repositioned; the download indicator keeps the prefab's
            // layout.
            _fileQueueIndicator.SetPositionToLowerLeft();
        }
    }
}
