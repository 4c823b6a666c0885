using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using OBTENEX.Portal.Contract.WCFModels;
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService
    {
        
        private BeginOperationDelegate onBeginJSONPingDelegate;
        
        private EndOperationDelegate onEndJSONPingDelegate;
        
        private System.Threading.SendOrPostCallback onJSONPingCompletedDelegate;
        
        private BeginOperationDelegate onBeginValidateTokenDelegate;
        
        private EndOperationDelegate onEndValidateTokenDelegate;
        
        private System.Threading.SendOrPostCallback onValidateTokenCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONValidateTokenDelegate;
        
        private EndOperationDelegate onEndJSONValidateTokenDelegate;
        
        private System.Threading.SendOrPostCallback onJSONValidateTokenCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONCheckEmailDelegate;
        
        private EndOperationDelegate onEndJSONCheckEmailDelegate;
        
        private System.Threading.SendOrPostCallback onJSONCheckEmailCompletedDelegate;
        
        private BeginOperationDelegate onBeginLoginDelegate;
        
        private EndOperationDelegate onEndLoginDelegate;
        
        private System.Threading.SendOrPostCallback onLoginCompletedDelegate;

        private BeginOperationDelegate onBeginJSONLoginDelegate;

        private EndOperationDelegate onEndJSONLoginDelegate;

        private System.Threading.SendOrPostCallback onJSONLoginCompletedDelegate;

        private BeginOperationDelegate onBeginJSONSSOLoginDelegate;

        private EndOperationDelegate onEndJSONSSOLoginDelegate;

        private System.Threading.SendOrPostCallback onJSONSSOLoginCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetAsyncSSOLoginDelegate;

        private EndOperationDelegate onEndJSONGetAsyncSSOLoginDelegate;

        private System.Threading.SendOrPostCallback onJSONGetAsyncSSOLoginCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetSSOLoginByNonceDelegate;

        private EndOperationDelegate onEndJSONGetSSOLoginByNonceDelegate;

        private System.Threading.SendOrPostCallback onJSONGetSSOLoginByNonceCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONFullSignUpDelegate;
        
        private EndOperationDelegate onEndJSONFullSignUpDelegate;
        
        private System.Threading.SendOrPostCallback onJSONFullSignUpCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetNameDelegate;
        
        private EndOperationDelegate onEndJSONSetNameDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetNameCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetPlayingSideAndStanceDelegate;
        
        private EndOperationDelegate onEndJSONSetPlayingSideAndStanceDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetPlayingSideAndStanceCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetExerciseOptionsDelegate;
        
        private EndOperationDelegate onEndJSONSetExerciseOptionsDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetExerciseOptionsCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetPromoCodeDelegate;
        
        private EndOperationDelegate onEndJSONSetPromoCodeDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetPromoCodeCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetLastAppleReviewRequestDelegate;
        
        private EndOperationDelegate onEndJSONSetLastAppleReviewRequestDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetLastAppleReviewRequestCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetGettingStartedShownRequestDelegate;
        
        private EndOperationDelegate onEndJSONSetGettingStartedShownRequestDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetGettingStartedShownRequestCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONAcceptTermsOfUseDelegate;
        
        private EndOperationDelegate onEndJSONAcceptTermsOfUseDelegate;
        
        private System.Threading.SendOrPostCallback onJSONAcceptTermsOfUseCompletedDelegate;

        private BeginOperationDelegate onBeginJSONSetTelmeViaGoalDelegate;

        private EndOperationDelegate onEndJSONSetTelmeViaGoalDelegate;

        private System.Threading.SendOrPostCallback onJSONSetTelmeViaGoalCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetTelmeViaGoalDelegate;

        private EndOperationDelegate onEndJSONGetTelmeViaGoalDelegate;

        private System.Threading.SendOrPostCallback onJSONGetTelmeViaGoalCompletedDelegate;

        private BeginOperationDelegate onBeginJSONSetAIMemoryDelegate;

        private EndOperationDelegate onEndJSONSetAIMemoryDelegate;

        private System.Threading.SendOrPostCallback onJSONSetAIMemoryCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetAIMemoriesDelegate;

        private EndOperationDelegate onEndJSONGetAIMemoriesDelegate;

        private System.Threading.SendOrPostCallback onJSONGetAIMemoriesCompletedDelegate;

        private BeginOperationDelegate onBeginPostTimeSessionDelegate;

        private EndOperationDelegate onEndPostTimeSessionDelegate;

        private System.Threading.SendOrPostCallback onPostTimeSessionCompletedDelegate;

        private BeginOperationDelegate onBeginJSONPostTimeSessionDelegate;

        private EndOperationDelegate onEndJSONPostTimeSessionDelegate;

        private System.Threading.SendOrPostCallback onJSONPostTimeSessionCompletedDelegate;
        
        private BeginOperationDelegate onBeginPostJSOResultsDelegate;
        
        private EndOperationDelegate onEndPostJSOResultsDelegate;
        
        private System.Threading.SendOrPostCallback onPostJSOResultsCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONPostHomeResultsDelegate;
        
        private EndOperationDelegate onEndJSONPostHomeResultsDelegate;
        
        private System.Threading.SendOrPostCallback onJSONPostHomeResultsCompletedDelegate;
        
        private BeginOperationDelegate onBeginPostRoundResultsDelegate;
        
        private EndOperationDelegate onEndPostRoundResultsDelegate;
        
        private System.Threading.SendOrPostCallback onPostRoundResultsCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSaveSystemSpecsDelegate;
        
        private EndOperationDelegate onEndJSONSaveSystemSpecsDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSaveSystemSpecsCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONLogPainDataDelegate;
        
        private EndOperationDelegate onEndJSONLogPainDataDelegate;
        
        private System.Threading.SendOrPostCallback onJSONLogPainDataCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONGetPainDataDelegate;
        
        private EndOperationDelegate onEndJSONGetPainDataDelegate;
        
        private System.Threading.SendOrPostCallback onJSONGetPainDataCompletedDelegate;

        private BeginOperationDelegate onBeginSaveRomCalibrationDelegate;

        private EndOperationDelegate onEndSaveRomCalibrationDelegate;

        private System.Threading.SendOrPostCallback onSaveRomCalibrationCompletedDelegate;

        private BeginOperationDelegate onBeginGetProgramDelegate;

        private EndOperationDelegate onEndGetProgramDelegate;

        private System.Threading.SendOrPostCallback onGetProgramCompletedDelegate;

        private BeginOperationDelegate onBeginCalculateDifficultyDelegate;

        private EndOperationDelegate onEndCalculateDifficultyDelegate;

        private System.Threading.SendOrPostCallback onCalculateDifficultyCompletedDelegate;

        private BeginOperationDelegate onBeginGenerateLevelByDifficultyDelegate;

        private EndOperationDelegate onEndGenerateLevelByDifficultyDelegate;

        private System.Threading.SendOrPostCallback onGenerateLevelByDifficultyCompletedDelegate;

        private BeginOperationDelegate onBeginChangeModuleConfigsDelegate;

        private EndOperationDelegate onEndChangeModuleConfigsDelegate;

        private System.Threading.SendOrPostCallback onChangeModuleConfigsCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetUserListDelegate;
        
        private EndOperationDelegate onEndJSONGetUserListDelegate;
        
        private System.Threading.SendOrPostCallback onJSONGetUserListCompletedDelegate;

        private BeginOperationDelegate onBeginJSONCreateUserAdvancedV2Delegate;

        private EndOperationDelegate onEndJSONCreateUserAdvancedV2Delegate;

        private System.Threading.SendOrPostCallback onJSONCreateUserAdvancedV2CompletedDelegate;

        private BeginOperationDelegate onBeginJSONCreateUserAdvancedV3Delegate;

        private EndOperationDelegate onEndJSONCreateUserAdvancedV3Delegate;

        private System.Threading.SendOrPostCallback onJSONCreateUserAdvancedV3CompletedDelegate;

        private BeginOperationDelegate onBeginJSONEnableIndependentAccessV2Delegate;

        private EndOperationDelegate onEndJSONEnableIndependentAccessV2Delegate;

        private System.Threading.SendOrPostCallback onJSONEnableIndependentAccessV2CompletedDelegate;

        private BeginOperationDelegate onBeginJSONEnableIndependentAccessV3Delegate;

        private EndOperationDelegate onEndJSONEnableIndependentAccessV3Delegate;

        private System.Threading.SendOrPostCallback onJSONEnableIndependentAccessV3CompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONDeactivateIndependentAccessDelegate;
        
        private EndOperationDelegate onEndJSONDeactivateIndependentAccessDelegate;
        
        private System.Threading.SendOrPostCallback onJSONDeactivateIndependentAccessCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONDeactivateAccountDelegate;
        
        private EndOperationDelegate onEndJSONDeactivateAccountDelegate;
        
        private System.Threading.SendOrPostCallback onJSONDeactivateAccountCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONReactivateAccountDelegate;
        
        private EndOperationDelegate onEndJSONReactivateAccountDelegate;
        
        private System.Threading.SendOrPostCallback onJSONReactivateAccountCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONDeleteAccountDelegate;

        private EndOperationDelegate onEndJSONDeleteAccountDelegate;

        private System.Threading.SendOrPostCallback onJSONDeleteAccountCompletedDelegate;

        private BeginOperationDelegate onBeginJSONEditUserV2Delegate;

        private EndOperationDelegate onEndJSONEditUserV2Delegate;

        private System.Threading.SendOrPostCallback onJSONEditUserV2CompletedDelegate;

        private BeginOperationDelegate onBeginJSONEditUserV3Delegate;

        private EndOperationDelegate onEndJSONEditUserV3Delegate;

        private System.Threading.SendOrPostCallback onJSONEditUserV3CompletedDelegate;

        private BeginOperationDelegate onBeginJSONSetAIFeaturePreferenceDelegate;

        private EndOperationDelegate onEndJSONSetAIFeaturePreferenceDelegate;

        private System.Threading.SendOrPostCallback onJSONSetAIFeaturePreferenceCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONResendInvitationDelegate;
        
        private EndOperationDelegate onEndJSONResendInvitationDelegate;
        
        private System.Threading.SendOrPostCallback onJSONResendInvitationCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONCancelInvitationDelegate;
        
        private EndOperationDelegate onEndJSONCancelInvitationDelegate;
        
        private System.Threading.SendOrPostCallback onJSONCancelInvitationCompletedDelegate;

        private BeginOperationDelegate onBeginJSONEditLoginInfoDelegate;
        
        private EndOperationDelegate onEndJSONEditLoginInfoDelegate;
        
        private System.Threading.SendOrPostCallback onJSONEditLoginInfoCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONGetTimeZoneListDelegate;
        
        private EndOperationDelegate onEndJSONGetTimeZoneListDelegate;
        
        private System.Threading.SendOrPostCallback onJSONGetTimeZoneListCompletedDelegate;
        
        private BeginOperationDelegate onBeginJSONSetupAppleSubscriptionDelegate;
        
        private EndOperationDelegate onEndJSONSetupAppleSubscriptionDelegate;
        
        private System.Threading.SendOrPostCallback onJSONSetupAppleSubscriptionCompletedDelegate;

        private BeginOperationDelegate onBeginJSONSaveUserDataV2Delegate;

        private EndOperationDelegate onEndJSONSaveUserDataV2Delegate;

        private System.Threading.SendOrPostCallback onJSONSaveUserDataV2CompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetUserDataDelegate;

        private EndOperationDelegate onEndJSONGetUserDataDelegate;

        private System.Threading.SendOrPostCallback onJSONGetUserDataCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetTelmeViaMasterPromptDelegate;

        private EndOperationDelegate onEndJSONGetTelmeViaMasterPromptDelegate;

        private System.Threading.SendOrPostCallback onJSONGetTelmeViaMasterPromptCompletedDelegate;

        private BeginOperationDelegate onBeginJSONLogTelmeViaConversationMessageDelegate;

        private EndOperationDelegate onEndJSONLogTelmeViaConversationMessageDelegate;

        private System.Threading.SendOrPostCallback onJSONLogTelmeViaConversationMessageCompletedDelegate;

        private BeginOperationDelegate onBeginJSONGetPlayDataDelegate;

        private EndOperationDelegate onEndJSONGetPlayDataDelegate;

        private System.Threading.SendOrPostCallback onJSONGetPlayDataCompletedDelegate;

        private BeginOperationDelegate onBeginJSONRCTHeartbeatDelegate;

        private EndOperationDelegate onEndJSONRCTHeartbeatDelegate;

        private System.Threading.SendOrPostCallback onJSONRCTHeartbeatCompletedDelegate;

        private BeginOperationDelegate onBeginJSONSSOUserVerifyDelegate;

        private EndOperationDelegate onEndJSONSSOUserVerifyDelegate;

        private System.Threading.SendOrPostCallback onJSONSSOUserVerifyCompletedDelegate;

        private BeginOperationDelegate onBeginOpenDelegate;
        
        private EndOperationDelegate onEndOpenDelegate;
        
        private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
        
        private BeginOperationDelegate onBeginCloseDelegate;
        
        private EndOperationDelegate onEndCloseDelegate;
        
        private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
        
        public PortalServiceClient()
        {
        }
        
        public PortalServiceClient(string endpointConfigurationName) : 
                base(BindingFor(endpointConfigurationName, DefaultAddress), DefaultAddress)
        {
        }
        
        public PortalServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(BindingFor(endpointConfigurationName, new System.ServiceModel.EndpointAddress(remoteAddress)), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
        }
        
        public PortalServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(BindingFor(endpointConfigurationName, remoteAddress), remoteAddress)
        {
        }
        
        public PortalServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public event System.EventHandler<JSONPingCompletedEventArgs> JSONPingCompleted;

        public event System.EventHandler<ValidateTokenCompletedEventArgs> ValidateTokenCompleted; 

        public event System.EventHandler<JSONValidateTokenCompletedEventArgs> JSONValidateTokenCompleted;

        public event System.EventHandler<JSONCheckEmailCompletedEventArgs> JSONCheckEmailCompleted;

        public event System.EventHandler<LoginCompletedEventArgs> LoginCompleted;

        public event System.EventHandler<JSONLoginCompletedEventArgs> JSONLoginCompleted;

        public event System.EventHandler<JSONSSOLoginCompletedEventArgs> JSONSSOLoginCompleted;

        public event System.EventHandler<JSONGetAsyncSSOLoginCompletedEventArgs> JSONGetAsyncSSOLoginCompleted;

        public event System.EventHandler<JSONGetSSOLoginByNonceCompletedEventArgs> JSONGetSSOLoginByNonceCompleted;

        public event System.EventHandler<JSONFullSignUpCompletedEventArgs> JSONFullSignUpCompleted;

        public event System.EventHandler<JSONSetNameCompletedEventArgs> JSONSetNameCompleted;

        public event System.EventHandler<JSONSetPlayingSideAndStanceCompletedEventArgs> JSONSetPlayingSideAndStanceCompleted;

        public event System.EventHandler<JSONSetExerciseOptionsCompletedEventArgs> JSONSetExerciseOptionsCompleted;

        public event System.EventHandler<JSONSetPromoCodeCompletedEventArgs> JSONSetPromoCodeCompleted;

        public event System.EventHandler<JSONSetLastAppleReviewRequestCompletedEventArgs> JSONSetLastAppleReviewRequestCompleted;

        public event System.EventHandler<JSONSetGettingStartedShownRequestCompletedEventArgs> JSONSetGettingStartedShownRequestCompleted;

        public event System.EventHandler<JSONAcceptTermsOfUseCompletedEventArgs> JSONAcceptTermsOfUseCompleted;

        public event System.EventHandler<JSONSetTelmeViaGoalCompletedEventArgs> JSONSetTelmeViaGoalCompleted;

        public event System.EventHandler<JSONGetTelmeViaGoalCompletedEventArgs> JSONGetTelmeViaGoalCompleted;

        public event System.EventHandler<JSONSetAIMemoryCompletedEventArgs> JSONSetAIMemoryCompleted;

        public event System.EventHandler<JSONGetAIMemoriesCompletedEventArgs> JSONGetAIMemoriesCompleted;

        public event System.EventHandler<PostTimeSessionCompletedEventArgs> PostTimeSessionCompleted;

        public event System.EventHandler<JSONPostTimeSessionCompletedEventArgs> JSONPostTimeSessionCompleted;
        
        public event System.EventHandler<PostJSOResultsCompletedEventArgs> PostJSOResultsCompleted;
        
        public event System.EventHandler<JSONPostHomeResultsCompletedEventArgs> JSONPostHomeResultsCompleted;
        
        public event System.EventHandler<PostRoundResultsCompletedEventArgs> PostRoundResultsCompleted;
        
        public event System.EventHandler<JSONSaveSystemSpecsCompletedEventArgs> JSONSaveSystemSpecsCompleted;
        
        public event System.EventHandler<JSONLogPainDataCompletedEventArgs> JSONLogPainDataCompleted;
        
        public event System.EventHandler<JSONGetPainDataCompletedEventArgs> JSONGetPainDataCompleted;

        public event System.EventHandler<SaveRomCalibrationCompletedEventArgs> SaveRomCalibrationCompleted;

        public event System.EventHandler<GetProgramCompletedEventArgs> GetProgramCompleted;

        public event System.EventHandler<CalculateDifficultyCompletedEventArgs> CalculateDifficultyCompleted;

        public event System.EventHandler<GenerateLevelByDifficultyCompletedEventArgs> GenerateLevelByDifficultyCompleted;

        public event System.EventHandler<ChangeModuleConfigsCompletedEventArgs> ChangeModuleConfigsCompleted;

        public event System.EventHandler<JSONGetUserListCompletedEventArgs> JSONGetUserListCompleted;

        public event System.EventHandler<JSONCreateUserAdvancedV2CompletedEventArgs> JSONCreateUserAdvancedV2Completed;

        public event System.EventHandler<JSONCreateUserAdvancedV3CompletedEventArgs> JSONCreateUserAdvancedV3Completed;

        public event System.EventHandler<JSONEnableIndependentAccessV2CompletedEventArgs> JSONEnableIndependentAccessV2Completed;

        public event System.EventHandler<JSONEnableIndependentAccessV3CompletedEventArgs> JSONEnableIndependentAccessV3Completed;
        
        public event System.EventHandler<JSONDeactivateIndependentAccessCompletedEventArgs> JSONDeactivateIndependentAccessCompleted;
        
        public event System.EventHandler<JSONDeactivateAccountCompletedEventArgs> JSONDeactivateAccountCompleted;
        
        public event System.EventHandler<JSONReactivateAccountCompletedEventArgs> JSONReactivateAccountCompleted;
        
        public event System.EventHandler<JSONDeleteAccountCompletedEventArgs> JSONDeleteAccountCompleted;

        public event System.EventHandler<JSONEditUserV2CompletedEventArgs> JSONEditUserV2Completed;

        public event System.EventHandler<JSONEditUserV3CompletedEventArgs> JSONEditUserV3Completed;

        public event System.EventHandler<JSONSetAIFeaturePreferenceCompletedEventArgs> JSONSetAIFeaturePreferenceCompleted;
        
        public event System.EventHandler<JSONResendInvitationCompletedEventArgs> JSONResendInvitationCompleted;
        
        public event System.EventHandler<JSONCancelInvitationCompletedEventArgs> JSONCancelInvitationCompleted;
        
        public event System.EventHandler<JSONEditLoginInfoCompletedEventArgs> JSONEditLoginInfoCompleted;
        
        public event System.EventHandler<JSONGetTimeZoneListCompletedEventArgs> JSONGetTimeZoneListCompleted;
        
        public event System.EventHandler<JSONSetupAppleSubscriptionCompletedEventArgs> JSONSetupAppleSubscriptionCompleted;

        public event System.EventHandler<JSONSaveUserDataV2CompletedEventArgs> JSONSaveUserDataV2Completed;

        public event System.EventHandler<JSONGetUserDataCompletedEventArgs> JSONGetUserDataCompleted;

        public event System.EventHandler<JSONGetTelmeViaMasterPromptCompletedEventArgs> JSONGetTelmeViaMasterPromptCompleted;

        public event System.EventHandler<JSONLogTelmeViaConversationMessageCompletedEventArgs> JSONLogTelmeViaConversationMessageCompleted;

        public event System.EventHandler<JSONGetPlayDataCompletedEventArgs> JSONGetPlayDataCompleted;

        public event System.EventHandler<JSONRCTHeartbeatCompletedEventArgs> JSONRCTHeartbeatCompleted;

        public event System.EventHandler<JSONSSOUserVerifyCompletedEventArgs> JSONSSOUserVerifyCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginJSONPing(System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginJSONPing(callback, asyncState);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        WCFResponse IPortalService.EndJSONPing(System.IAsyncResult result)
        {
            return base.Channel.EndJSONPing(result);
        }
        
        private System.IAsyncResult OnBeginJSONPing(object[] inValues, System.AsyncCallback callback, object asyncState)
        {
            return ((IPortalService)(this)).BeginJSONPing(callback, asyncState);
        }
        
        private object[] OnEndJSONPing(System.IAsyncResult result)
        {
            WCFResponse retVal = ((IPortalService)(this)).EndJSONPing(result);
            return new object[] {
                    retVal};
        }
        
        private void OnJSONPingCompleted(object state)
        {
            if ((this.JSONPingCompleted != null))
            {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.JSONPingCompleted(this, new JSONPingCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void JSONPingAsync()
        {
            this.JSONPingAsync(null);
        }
        
        public void JSONPingAsync(object userState)
        {
            if ((this.onBeginJSONPingDelegate == null))
            {
                this.onBeginJSONPingDelegate = new BeginOperationDelegate(this.OnBeginJSONPing);
            }
            if ((this.onEndJSONPingDelegate == null))
            {
                this.onEndJSONPingDelegate = new EndOperationDelegate(this.OnEndJSONPing);
            }
            if ((this.onJSONPingCompletedDelegate == null))
            {
                this.onJSONPingCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnJSONPingCompleted);
            }
            base.InvokeAsync(this.onBeginJSONPingDelegate, null, this.onEndJSONPingDelegate, this.onJSONPingCompletedDelegate, userState);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.IAsyncResult IPortalService.BeginValidateToken(WCFRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginValidateToken(request, callback, asyncState);
        }
    }

