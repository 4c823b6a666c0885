public partial class PortalServiceClient : System.ServiceModel.ClientBase<IPortalService>, IPortalService {

    private partial class PortalServiceClientChannel : System.ServiceModel.ClientBase<IPortalService>.ChannelBase<IPortalService>, IPortalService {
        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONCreateUserAdvancedV3(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, System.AsyncCallback callback, object asyncState) {
            // The operation takes exactly one parameter, so the array has one slot. Its order must
            // match the parameter order declared on the contract operation.
            object[] _args = new object[1];
            _args[0] = request;
            // This name must match the operation name on IPortalService exactly. A mismatch
            // compiles but only fails when the call is made.
            System.IAsyncResult _result = base.BeginInvoke("JSONCreateUserAdvancedV3", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse EndJSONCreateUserAdvancedV3(System.IAsyncResult result) {
            // The array is empty because the operation has no out or ref parameters. EndInvoke
            // would write any such values into it.
            object[] _args = new object[0];
            // Pass only the IAsyncResult that BeginJSONCreateUserAdvancedV3 returned. A service
            // fault or transport error is raised here, not in the Begin call.
            OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse)(base.EndInvoke("JSONCreateUserAdvancedV3", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONEnableIndependentAccessV2(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2 request, System.AsyncCallback callback, object asyncState) {
            // The V2 request type is listed as a KnownType on WCFRequest, so it serialises under
            // the shared data contract namespace.
            object[] _args = new object[1];
            _args[0] = request;
            // V2 and V3 are separate operations with different request types but the same response
            // type. Keep each name paired with its own request class.
            System.IAsyncResult _result = base.BeginInvoke("JSONEnableIndependentAccessV2", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse EndJSONEnableIndependentAccessV2(System.IAsyncResult result) {
            object[] _args = new object[0];
            // Both the V2 and V3 enable calls return WCFEnableIndependentAccessResponse. Changing
            // one response type means changing both casts.
            OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse)(base.EndInvoke("JSONEnableIndependentAccessV2", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONEnableIndependentAccessV3(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3 request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Must stay "JSONEnableIndependentAccessV3". Sending a V3 request to the V2 operation
            // name would bind it to the wrong parameter type.
            System.IAsyncResult _result = base.BeginInvoke("JSONEnableIndependentAccessV3", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse EndJSONEnableIndependentAccessV3(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse)(base.EndInvoke("JSONEnableIndependentAccessV3", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONDeactivateIndependentAccess(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            // A plain WCFRequest is enough here. The target account is carried in the base fields,
            // such as ForUserId, rather than in a derived request.
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONDeactivateIndependentAccess", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONDeactivateIndependentAccess(System.IAsyncResult result) {
            object[] _args = new object[0];
            // The result is only a WCFPingResponse, so callers learn success or failure and get no
            // account data back.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONDeactivateIndependentAccess", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONDeactivateAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Deactivate, reactivate and delete all share this shape: a WCFRequest goes in and a
            // WCFPingResponse comes out. Only the operation name tells them apart.
            System.IAsyncResult _result = base.BeginInvoke("JSONDeactivateAccount", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONDeactivateAccount(System.IAsyncResult result) {
            object[] _args = new object[0];
            // The cast fails with InvalidCastException if the service contract ever returns a
            // different type for this operation.
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONDeactivateAccount", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONReactivateAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            System.IAsyncResult _result = base.BeginInvoke("JSONReactivateAccount", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONReactivateAccount(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONReactivateAccount", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONDeleteAccount(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // "JSONDeleteAccount" is a different operation from "JSONDeactivateAccount" even
            // though the argument and result types are the same. Keep this name exact.
            System.IAsyncResult _result = base.BeginInvoke("JSONDeleteAccount", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONDeleteAccount(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONDeleteAccount", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONEditUserV2(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2 request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The edit path reuses the request types of the create path. V2 and V3 here match the
            // V2 and V3 request classes listed as known types.
            System.IAsyncResult _result = base.BeginInvoke("JSONEditUserV2", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse EndJSONEditUserV2(System.IAsyncResult result) {
            object[] _args = new object[0];
            // Editing returns the same WCFCreateEditUserResponse type as creating, so callers
            // handle both through one type.
            OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse)(base.EndInvoke("JSONEditUserV2", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONEditUserV3(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3 request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The V3 edit request is the same class as the one JSONCreateUserAdvancedV3 sends.
            // Only the operation name decides whether a user is created or edited.
            System.IAsyncResult _result = base.BeginInvoke("JSONEditUserV3", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse EndJSONEditUserV3(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse)(base.EndInvoke("JSONEditUserV3", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONSetAIFeaturePreference(OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The preference request is a WCFRequest subtype, so the base fields, such as ApiToken
            // and ForUserId, travel with it.
            System.IAsyncResult _result = base.BeginInvoke("JSONSetAIFeaturePreference", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetAIFeaturePreference(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetAIFeaturePreference", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONResendInvitation(OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Resending uses its own request type, but cancelling, below, uses the plain
            // WCFRequest. The two are not interchangeable.
            System.IAsyncResult _result = base.BeginInvoke("JSONResendInvitation", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONResendInvitation(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONResendInvitation", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONCancelInvitation(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Cancelling passes only the base request fields. Any invitation identifier must be
            // carried by those fields.
            System.IAsyncResult _result = base.BeginInvoke("JSONCancelInvitation", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONCancelInvitation(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONCancelInvitation", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONEditLoginInfo(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // WCFEditLoginInfoRequest must remain registered as a KnownType on WCFRequest for it
            // to serialise as a request.
            System.IAsyncResult _result = base.BeginInvoke("JSONEditLoginInfo", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse EndJSONEditLoginInfo(System.IAsyncResult result) {
            object[] _args = new object[0];
            // This is one of the few operations with a dedicated response type. Match the cast to
            // WCFEditLoginInfoResponse.
            OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse)(base.EndInvoke("JSONEditLoginInfo", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONGetTimeZoneList(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Even a list lookup sends a full WCFRequest, so the caller fills in the same base
            // fields as for the other calls.
            System.IAsyncResult _result = base.BeginInvoke("JSONGetTimeZoneList", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse EndJSONGetTimeZoneList(System.IAsyncResult result) {
            object[] _args = new object[0];
            // The result is WCFTimeZoneResponse, not the generic ping response.
            OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse)(base.EndInvoke("JSONGetTimeZoneList", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONSetupAppleSubscription(OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The result is a WCFPingResponse, so only success or failure comes back from the
            // subscription setup.
            System.IAsyncResult _result = base.BeginInvoke("JSONSetupAppleSubscription", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSetupAppleSubscription(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSetupAppleSubscription", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONSaveUserDataV2(OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The "V2" suffix belongs to the operation name only. The request class
            // WCFUserDataRequest has no version suffix.
            System.IAsyncResult _result = base.BeginInvoke("JSONSaveUserDataV2", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONSaveUserDataV2(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONSaveUserDataV2", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONGetUserData(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Reading user data takes a plain WCFRequest, while saving takes WCFUserDataRequest.
            // The two directions use different types.
            System.IAsyncResult _result = base.BeginInvoke("JSONGetUserData", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse EndJSONGetUserData(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse)(base.EndInvoke("JSONGetUserData", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONGetTelmeViaMasterPrompt(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The operation name contains "TelmeVia" exactly as written. It must match the contract
            // name character for character.
            System.IAsyncResult _result = base.BeginInvoke("JSONGetTelmeViaMasterPrompt", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse EndJSONGetTelmeViaMasterPrompt(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse)(base.EndInvoke("JSONGetTelmeViaMasterPrompt", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONLogTelmeViaConversationMessage(OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // Each conversation message is logged through its own call. The result only reports
            // success.
            System.IAsyncResult _result = base.BeginInvoke("JSONLogTelmeViaConversationMessage", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONLogTelmeViaConversationMessage(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONLogTelmeViaConversationMessage", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONGetPlayData(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The play-data request type is specific to this operation, and so is the response
            // type WCFPlayDataResponse.
            System.IAsyncResult _result = base.BeginInvoke("JSONGetPlayData", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse EndJSONGetPlayData(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse)(base.EndInvoke("JSONGetPlayData", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONRCTHeartbeat(OBTENEX.Portal.Contract.WCFModels.WCFRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The heartbeat sends only the base request fields and gets a WCFPingResponse back.
            System.IAsyncResult _result = base.BeginInvoke("JSONRCTHeartbeat", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFPingResponse EndJSONRCTHeartbeat(System.IAsyncResult result) {
            object[] _args = new object[0];
            OBTENEX.Portal.Contract.WCFModels.WCFPingResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFPingResponse)(base.EndInvoke("JSONRCTHeartbeat", _args, result)));
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public System.IAsyncResult BeginJSONSSOUserVerify(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest request, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[1];
            _args[0] = request;
            // The SSO verify request is listed as a KnownType on WCFRequest along with
            // WCFSSOLoginRequest. This operation uses only the verify type.
            System.IAsyncResult _result = base.BeginInvoke("JSONSSOUserVerify", _args, callback, asyncState);
            return _result;
        }

        /// <summary>
        /// This API supports the portal infrastructure and is not intended to be used directly from you code.
        /// </summary>
        public OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse EndJSONSSOUserVerify(System.IAsyncResult result) {
            object[] _args = new object[0];
            // Call this once for each Begin call, with its IAsyncResult. Any fault raised by the
            // verification surfaces here.
            OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse _result = ((OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse)(base.EndInvoke("JSONSSOUserVerify", _args, result)));
            return _result;
        }
    }
}
