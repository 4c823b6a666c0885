/*
 * Gives each asynchronous portal operation its own completed-event argument type on top of one
 * generic base. The base keeps the raw results array beside the error, cancel flag and caller
 * state that AsyncCompletedEventArgs holds, and unpacks the reply only when Result is read. The
 * subclasses add no state or logic: they fix TResult to one reply type and forward their four
 * constructor arguments unchanged, so a handler gets a typed Result without casting. The checks
 * run on every read of Result, so a handler that does not want it to throw should test Error and
 * Cancelled first.
 */
using System;
using System.ComponentModel;
using OBTENEX.Portal.Contract.WCFModels;

/// <summary>
/// What the client's Completed events hand their handlers: the reply of one operation. The client
/// builds each from InvokeAsync's results, whose one element is the reply; reading Result
/// rethrows the call's error, or throws when it was cancelled.
/// </summary>
public class PortalServiceCompletedEventArgs<TResult> : AsyncCompletedEventArgs
{
    /// <summary>
    /// Kept as the array passed in, not a copy, so a later change to that array shows through
    /// Result; only its first element is ever read.
    /// </summary>
    private readonly object[] results;

    /// <summary>
    /// Error, cancel flag and user state go to AsyncCompletedEventArgs, which exposes them as
    /// Error, Cancelled and UserState; the user state lets a caller match a reply to its own
    /// request when several calls are in flight. The constructor does not check results, so a null
    /// or empty array fails only later, when Result is read.
    /// </summary>
    public PortalServiceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) :
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    public TResult Result
    {
        get
        {
            // Must run before the array is touched. For a failed call it throws a
            // TargetInvocationException whose InnerException is the call's error, and only when
            // there is no error does a cancelled call throw InvalidOperationException. So a failed
            // call whose results array is null reports its own error instead of a
            // NullReferenceException.
            base.RaiseExceptionIfNecessary();
            // Cast from object at each read. A null array throws NullReferenceException, an empty
            // one IndexOutOfRangeException, and an element of another type InvalidCastException.
            // Example: results = { reply } with no error returns reply as TResult.
            return (TResult)this.results[0];
        }
    }
}

/// <summary>
/// Every subclass from here on has a constructor that hands its four arguments to the base
/// unchanged; the class only binds one operation's event to one reply type, here
/// WCFCalculateDifficultyResponse.
/// </summary>
public class CalculateDifficultyCompletedEventArgs : PortalServiceCompletedEventArgs<WCFCalculateDifficultyResponse>
{
    public CalculateDifficultyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reads the same WCFProgramResponse as GetProgramCompletedEventArgs, so code that processes that
/// type can take the Result of either event, yet the two stay separate types.
/// </summary>
public class ChangeModuleConfigsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFProgramResponse>
{
    public ChangeModuleConfigsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class GenerateLevelByDifficultyCompletedEventArgs : PortalServiceCompletedEventArgs<WCFGenerateLevelByDifficultyResponse>
{
    public GenerateLevelByDifficultyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Shares WCFProgramResponse with ChangeModuleConfigsCompletedEventArgs above; Result reads the
/// same first element either way.
/// </summary>
public class GetProgramCompletedEventArgs : PortalServiceCompletedEventArgs<WCFProgramResponse>
{
    public GetProgramCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// First of many events whose Result is a WCFPingResponse: these operations hand back that common
/// reply type rather than one of their own.
/// </summary>
public class JSONAcceptTermsOfUseCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONAcceptTermsOfUseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONCancelInvitationCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONCancelInvitationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// WCFCheckEmailResponse belongs to this event alone among the types in this file.
/// </summary>
public class JSONCheckEmailCompletedEventArgs : PortalServiceCompletedEventArgs<WCFCheckEmailResponse>
{
    public JSONCheckEmailCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// JSONCreateUserAdvancedV2 and V3, and JSONEditUserV2 and V3 below, all read a
/// WCFCreateEditUserResponse, so one routine for that type can take the Result of any of the four.
/// </summary>
public class JSONCreateUserAdvancedV2CompletedEventArgs : PortalServiceCompletedEventArgs<WCFCreateEditUserResponse>
{
    public JSONCreateUserAdvancedV2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONCreateUserAdvancedV3CompletedEventArgs : PortalServiceCompletedEventArgs<WCFCreateEditUserResponse>
{
    public JSONCreateUserAdvancedV3CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The deactivate, delete and reactivate account events all read a WCFPingResponse rather than a
/// type of their own.
/// </summary>
public class JSONDeactivateAccountCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONDeactivateAccountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONDeactivateIndependentAccessCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONDeactivateIndependentAccessCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONDeleteAccountCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONDeleteAccountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Unlike the account events around it, this one reads its own WCFEditLoginInfoResponse.
/// </summary>
public class JSONEditLoginInfoCompletedEventArgs : PortalServiceCompletedEventArgs<WCFEditLoginInfoResponse>
{
    public JSONEditLoginInfoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Same reply type as the two create-user events above.
/// </summary>
public class JSONEditUserV2CompletedEventArgs : PortalServiceCompletedEventArgs<WCFCreateEditUserResponse>
{
    public JSONEditUserV2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONEditUserV3CompletedEventArgs : PortalServiceCompletedEventArgs<WCFCreateEditUserResponse>
{
    public JSONEditUserV3CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The V2 and V3 enable events share WCFEnableIndependentAccessResponse, while the deactivate event
/// above reads only a WCFPingResponse.
/// </summary>
public class JSONEnableIndependentAccessV2CompletedEventArgs : PortalServiceCompletedEventArgs<WCFEnableIndependentAccessResponse>
{
    public JSONEnableIndependentAccessV2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONEnableIndependentAccessV3CompletedEventArgs : PortalServiceCompletedEventArgs<WCFEnableIndependentAccessResponse>
{
    public JSONEnableIndependentAccessV3CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reads WCFFullSignUpResponse, which is not the WCFCreateEditUserResponse of the create-user
/// events.
/// </summary>
public class JSONFullSignUpCompletedEventArgs : PortalServiceCompletedEventArgs<WCFFullSignUpResponse>
{
    public JSONFullSignUpCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The list reply WCFAIMemoryListResponse here differs from WCFAIMemoryResponse, which
/// JSONSetAIMemoryCompletedEventArgs reads.
/// </summary>
public class JSONGetAIMemoriesCompletedEventArgs : PortalServiceCompletedEventArgs<WCFAIMemoryListResponse>
{
    public JSONGetAIMemoriesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// One of five events whose Result is a WCFLoginResponse, with JSONGetSSOLoginByNonce, JSONLogin,
/// JSONSSOLogin and Login.
/// </summary>
public class JSONGetAsyncSSOLoginCompletedEventArgs : PortalServiceCompletedEventArgs<WCFLoginResponse>
{
    public JSONGetAsyncSSOLoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reading pain data gives a WCFPainDataResponse, while JSONLogPainDataCompletedEventArgs, for
/// writing it, gives a WCFPingResponse.
/// </summary>
public class JSONGetPainDataCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPainDataResponse>
{
    public JSONGetPainDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONGetPlayDataCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPlayDataResponse>
{
    public JSONGetPlayDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Same WCFLoginResponse as the other login events.
/// </summary>
public class JSONGetSSOLoginByNonceCompletedEventArgs : PortalServiceCompletedEventArgs<WCFLoginResponse>
{
    public JSONGetSSOLoginByNonceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The get event for a goal reads a reply type of its own, while the matching set event further
/// down reads a WCFPingResponse.
/// </summary>
public class JSONGetTelmeViaGoalCompletedEventArgs : PortalServiceCompletedEventArgs<WCFTelmeViaGoalResponse>
{
    public JSONGetTelmeViaGoalCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONGetTelmeViaMasterPromptCompletedEventArgs : PortalServiceCompletedEventArgs<WCFTelmeViaMasterPromptResponse>
{
    public JSONGetTelmeViaMasterPromptCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// WCFTimeZoneResponse belongs to this event alone here.
/// </summary>
public class JSONGetTimeZoneListCompletedEventArgs : PortalServiceCompletedEventArgs<WCFTimeZoneResponse>
{
    public JSONGetTimeZoneListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONGetUserDataCompletedEventArgs : PortalServiceCompletedEventArgs<WCFUserDataResponse>
{
    public JSONGetUserDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONGetUserListCompletedEventArgs : PortalServiceCompletedEventArgs<WCFUserListResponse>
{
    public JSONGetUserListCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Like the other log event below, its Result is the common WCFPingResponse.
/// </summary>
public class JSONLogPainDataCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONLogPainDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONLogTelmeViaConversationMessageCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONLogTelmeViaConversationMessageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Distinct from LoginCompletedEventArgs near the end of the file, though both read a
/// WCFLoginResponse.
/// </summary>
public class JSONLoginCompletedEventArgs : PortalServiceCompletedEventArgs<WCFLoginResponse>
{
    public JSONLoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reads WCFResponse, not the WCFPingResponse that many other events here read.
/// </summary>
public class JSONPingCompletedEventArgs : PortalServiceCompletedEventArgs<WCFResponse>
{
    public JSONPingCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Posting home results reads a WCFPingResponse, while PostRoundResultsCompletedEventArgs reads a
/// WCFResponse.
/// </summary>
public class JSONPostHomeResultsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONPostHomeResultsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// This and PostTimeSessionCompletedEventArgs near the end read the same WCFPingResponse.
/// </summary>
public class JSONPostTimeSessionCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONPostTimeSessionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Heartbeat replies also come as the common WCFPingResponse.
/// </summary>
public class JSONRCTHeartbeatCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONRCTHeartbeatCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONReactivateAccountCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONReactivateAccountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONResendInvitationCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONResendInvitationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Same login reply type as JSONGetAsyncSSOLogin and JSONGetSSOLoginByNonce.
/// </summary>
public class JSONSSOLoginCompletedEventArgs : PortalServiceCompletedEventArgs<WCFLoginResponse>
{
    public JSONSSOLoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Verifying an SSO user reads its own WCFSSOUserVerifyResponse rather than a login reply.
/// </summary>
public class JSONSSOUserVerifyCompletedEventArgs : PortalServiceCompletedEventArgs<WCFSSOUserVerifyResponse>
{
    public JSONSSOUserVerifyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Saving system specs reads only a WCFPingResponse.
/// </summary>
public class JSONSaveSystemSpecsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSaveSystemSpecsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSaveUserDataV2CompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSaveUserDataV2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSetAIFeaturePreferenceCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetAIFeaturePreferenceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Setting one AI memory reads a WCFAIMemoryResponse, not the list type of the get event.
/// </summary>
public class JSONSetAIMemoryCompletedEventArgs : PortalServiceCompletedEventArgs<WCFAIMemoryResponse>
{
    public JSONSetAIMemoryCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The set events from here on mostly read a WCFPingResponse; JSONSetName is the exception.
/// </summary>
public class JSONSetExerciseOptionsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetExerciseOptionsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSetGettingStartedShownRequestCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetGettingStartedShownRequestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSetLastAppleReviewRequestCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetLastAppleReviewRequestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Unlike its neighbouring set events, it reads a reply type of its own, WCFSetNameResponse.
/// </summary>
public class JSONSetNameCompletedEventArgs : PortalServiceCompletedEventArgs<WCFSetNameResponse>
{
    public JSONSetNameCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Its Result is the common WCFPingResponse, as for the promo code event below.
/// </summary>
public class JSONSetPlayingSideAndStanceCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetPlayingSideAndStanceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSetPromoCodeCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetPromoCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The set side of the goal pair: only a WCFPingResponse comes back.
/// </summary>
public class JSONSetTelmeViaGoalCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetTelmeViaGoalCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

public class JSONSetupAppleSubscriptionCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONSetupAppleSubscriptionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Pairs with ValidateTokenCompletedEventArgs at the end; both read a WCFPingResponse.
/// </summary>
public class JSONValidateTokenCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public JSONValidateTokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The fifth WCFLoginResponse event, separate from JSONLoginCompletedEventArgs.
/// </summary>
public class LoginCompletedEventArgs : PortalServiceCompletedEventArgs<WCFLoginResponse>
{
    public LoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reads the common WCFPingResponse, unlike PostRoundResults below.
/// </summary>
public class PostJSOResultsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public PostJSOResultsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Reads WCFResponse, as do JSONPing and SaveRomCalibration.
/// </summary>
public class PostRoundResultsCompletedEventArgs : PortalServiceCompletedEventArgs<WCFResponse>
{
    public PostRoundResultsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Same WCFPingResponse as JSONPostTimeSessionCompletedEventArgs, though it is a separate type.
/// </summary>
public class PostTimeSessionCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public PostTimeSessionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// The third and last event here whose Result is a WCFResponse.
/// </summary>
public class SaveRomCalibrationCompletedEventArgs : PortalServiceCompletedEventArgs<WCFResponse>
{
    public SaveRomCalibrationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}

/// <summary>
/// Last of the subclasses; like the rest it adds nothing beyond its constructor, so a change to how
/// replies are read belongs in the generic base.
/// </summary>
public class ValidateTokenCompletedEventArgs : PortalServiceCompletedEventArgs<WCFPingResponse>
{
    public ValidateTokenCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
        : base(results, exception, cancelled, userState) { }
}
