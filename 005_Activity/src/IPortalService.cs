using System;
using System.ServiceModel;
using OBTENEX.Portal.Contract.WCFModels;

[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(ConfigurationName = "IPortalService")]
public interface IPortalService
{
    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONPing(AsyncCallback callback, object asyncState);
    WCFResponse EndJSONPing(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginValidateToken(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndValidateToken(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONValidateToken(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONValidateToken(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONCheckEmail(WCFCheckEmailRequest request, AsyncCallback callback, object asyncState);
    WCFCheckEmailResponse EndJSONCheckEmail(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginLogin(WCFLoginRequest request, AsyncCallback callback, object asyncState);
    WCFLoginResponse EndLogin(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONLogin(WCFLoginRequest request, AsyncCallback callback, object asyncState);
    WCFLoginResponse EndJSONLogin(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSSOLogin(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState);
    WCFLoginResponse EndJSONSSOLogin(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetAsyncSSOLogin(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState);
    WCFLoginResponse EndJSONGetAsyncSSOLogin(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetSSOLoginByNonce(WCFSSOLoginRequest request, AsyncCallback callback, object asyncState);
    WCFLoginResponse EndJSONGetSSOLoginByNonce(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONFullSignUp(WCFFullSignUpRequest request, AsyncCallback callback, object asyncState);
    WCFFullSignUpResponse EndJSONFullSignUp(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetName(WCFSetNameRequest request, AsyncCallback callback, object asyncState);
    WCFSetNameResponse EndJSONSetName(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetPlayingSideAndStance(WCFSetPlayingSideAndStanceRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetPlayingSideAndStance(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetExerciseOptions(WCFSetExerciseOptionsRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetExerciseOptions(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetPromoCode(WCFSetPromoCodeRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetPromoCode(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetLastAppleReviewRequest(WCFSetLastReviewRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetLastAppleReviewRequest(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetGettingStartedShownRequest(WCFSetGettingStartedShownRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetGettingStartedShownRequest(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONAcceptTermsOfUse(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONAcceptTermsOfUse(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetTelmeViaGoal(WCFSetTelmeViaGoalRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetTelmeViaGoal(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetTelmeViaGoal(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFTelmeViaGoalResponse EndJSONGetTelmeViaGoal(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetAIMemory(WCFSetAIMemoryRequest request, AsyncCallback callback, object asyncState);
    WCFAIMemoryResponse EndJSONSetAIMemory(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetAIMemories(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFAIMemoryListResponse EndJSONGetAIMemories(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginPostTimeSession(WCFTimeSession timeSession, AsyncCallback callback, object asyncState);
    WCFPingResponse EndPostTimeSession(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONPostTimeSession(WCFTimeSession request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONPostTimeSession(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginPostJSOResults(WCFJSOResult jsoResult, AsyncCallback callback, object asyncState);
    WCFPingResponse EndPostJSOResults(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONPostHomeResults(WCFHomeResult request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONPostHomeResults(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginPostRoundResults(WCFRoundResult roundResults, AsyncCallback callback, object asyncState);
    WCFResponse EndPostRoundResults(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSaveSystemSpecs(WCFSystemSpecs request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSaveSystemSpecs(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONLogPainData(WCFLogPainDataRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONLogPainData(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetPainData(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPainDataResponse EndJSONGetPainData(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginSaveRomCalibration(WCFRomCalibration wcfRom, AsyncCallback callback, object asyncState);
    WCFResponse EndSaveRomCalibration(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginGetProgram(int moduleId, int programId, int clientId, AsyncCallback callback, object asyncState);
    WCFProgramResponse EndGetProgram(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginCalculateDifficulty(string moduleType, string version, WCFLevelConfiguration[] configurations, AsyncCallback callback, object asyncState);
    WCFCalculateDifficultyResponse EndCalculateDifficulty(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginGenerateLevelByDifficulty(int levelId, int difficulty, WCFLevelConfiguration[] configurations, AsyncCallback callback, object asyncState);
    WCFGenerateLevelByDifficultyResponse EndGenerateLevelByDifficulty(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginChangeModuleConfigs(int moduleid, string stance, string playingSide, int levelid, WCFLevelConfiguration[] configurations, AsyncCallback callback, object asyncState);
    WCFProgramResponse EndChangeModuleConfigs(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetUserList(WCFUserListRequest request, AsyncCallback callback, object asyncState);
    WCFUserListResponse EndJSONGetUserList(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONCreateUserAdvancedV2(WCFCreateEditUserRequestV2 request, AsyncCallback callback, object asyncState);
    WCFCreateEditUserResponse EndJSONCreateUserAdvancedV2(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONCreateUserAdvancedV3(WCFCreateEditUserRequestV3 request, AsyncCallback callback, object asyncState);
    WCFCreateEditUserResponse EndJSONCreateUserAdvancedV3(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONEnableIndependentAccessV2(WCFEnableIndependentAccessRequestV2 request, AsyncCallback callback, object asyncState);
    WCFEnableIndependentAccessResponse EndJSONEnableIndependentAccessV2(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONEnableIndependentAccessV3(WCFEnableIndependentAccessRequestV3 request, AsyncCallback callback, object asyncState);
    WCFEnableIndependentAccessResponse EndJSONEnableIndependentAccessV3(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONDeactivateIndependentAccess(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONDeactivateIndependentAccess(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONDeactivateAccount(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONDeactivateAccount(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONReactivateAccount(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONReactivateAccount(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONDeleteAccount(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONDeleteAccount(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONEditUserV2(WCFCreateEditUserRequestV2 request, AsyncCallback callback, object asyncState);
    WCFCreateEditUserResponse EndJSONEditUserV2(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONEditUserV3(WCFCreateEditUserRequestV3 request, AsyncCallback callback, object asyncState);
    WCFCreateEditUserResponse EndJSONEditUserV3(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetAIFeaturePreference(WCFSetAIFeaturePreferenceRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetAIFeaturePreference(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONResendInvitation(WCFResendInvitationRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONResendInvitation(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONCancelInvitation(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONCancelInvitation(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONEditLoginInfo(WCFEditLoginInfoRequest request, AsyncCallback callback, object asyncState);
    WCFEditLoginInfoResponse EndJSONEditLoginInfo(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetTimeZoneList(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFTimeZoneResponse EndJSONGetTimeZoneList(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSetupAppleSubscription(WCFAppleSubscriptionRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSetupAppleSubscription(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSaveUserDataV2(WCFUserDataRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONSaveUserDataV2(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetUserData(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFUserDataResponse EndJSONGetUserData(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetTelmeViaMasterPrompt(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFTelmeViaMasterPromptResponse EndJSONGetTelmeViaMasterPrompt(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONLogTelmeViaConversationMessage(WCFLogConversationMessageRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONLogTelmeViaConversationMessage(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONGetPlayData(WCFPlayDataRequest request, AsyncCallback callback, object asyncState);
    WCFPlayDataResponse EndJSONGetPlayData(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONRCTHeartbeat(WCFRequest request, AsyncCallback callback, object asyncState);
    WCFPingResponse EndJSONRCTHeartbeat(IAsyncResult result);

    [OperationContract(AsyncPattern = true)]
    IAsyncResult BeginJSONSSOUserVerify(WCFSSOUserVerifyRequest request, AsyncCallback callback, object asyncState);
    WCFSSOUserVerifyResponse EndJSONSSOUserVerify(IAsyncResult result);
}
