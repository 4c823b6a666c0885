/*
 * Declares the request messages that clients send to the portal's service operations. Each one is
 * a data contract whose attribute fixes its wire name and namespace, so the XML does not change if
 * the C# class is renamed. Most derive from WCFRequest and add only the fields one operation
 * needs. WCFCreateEditUserRequestV3 instead extends WCFCreateEditUserRequestV2, and WCFPainData is
 * a plain value type nested inside a request. No member sets Order, so DataContractSerializer
 * writes base members first and then each class's own members alphabetically.
 */
using System;
using System.Runtime.Serialization;
using OBTENEX.Portal.Lib;

namespace OBTENEX.Portal.Contract.WCFModels
{
    /// <summary>
    /// Signs in with a name or e-mail and a password.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFLoginRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFLoginRequest : WCFRequest
    {
        /// <summary>
        /// A single field takes either identifier, so the client does not say which kind it sent.
        /// </summary>
        [DataMember]
        public string UsernameOrEmail { get; set; }

        [DataMember]
        public string Password { get; set; }
    }

    /// <summary>
    /// Signs in through an identity provider's token, or by the nonce of a browser sign-in; ContinueToSignUp creates the account when none exists.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFSSOLoginRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSSOLoginRequest : WCFRequest
    {
        /// <summary>
        /// If the client leaves this member out, deserialization keeps the field's default of 0,
        /// which is LoginMode.None rather than any provider.
        /// </summary>
        [DataMember]
        public LoginMode LoginMode { get; set; }

        [DataMember]
        public string Token { get; set; }

        /// <summary>
        /// Nonce is the alternative to Token described above, for a sign-in that started in a
        /// browser.
        /// </summary>
        [DataMember]
        public string Nonce { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// An omitted member deserializes as false, so a client that does not send it never reaches
        /// the create-account path.
        /// </summary>
        [DataMember]
        public bool ContinueToSignUp { get; set; }
    }

    /// <summary>
    /// Asks whether an identity provider's token belongs to the signed-in user.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFSSOUserVerifyRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSSOUserVerifyRequest : WCFRequest
    {
        /// <summary>
        /// Only the token travels here; the user it is compared with is not a field of this
        /// message.
        /// </summary>
        [DataMember]
        public string SSOToken { get; set; }
    }

    /// <summary>
    /// Creates a patient account and signs it in.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFFullSignUpRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFFullSignUpRequest : WCFRequest
    {
        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// WCFFullSignUpResponse reports problems with this field separately, in
        /// ConfirmationPasswordErrors and ConfirmationPasswordErrorMessages.
        /// </summary>
        [DataMember]
        public string ConfirmationPassword { get; set; }

        /// <summary>
        /// This is sent as a Culture enum, while WCFUser sends Language back as a string.
        /// </summary>
        [DataMember]
        public Culture Language { get; set; }
    }

    /// <summary>
    /// Asks which sign-in modes an e-mail address has.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFCheckEmailRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFCheckEmailRequest : WCFRequest
    {
        [DataMember]
        public string Email { get; set; }
    }

    /// <summary>
    /// V2 with the user's AI feature preference.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFCreateEditUserRequestV3", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFCreateEditUserRequestV3 : WCFCreateEditUserRequestV2
    {
        /// <summary>
        /// This is the only member V3 adds. Because base members are written first, every V2 field
        /// precedes this one on the wire.
        /// </summary>
        [DataMember]
        public AIFeaturePreference AIFeaturePreference { get; set; }
    }

    /// <summary>
    /// The user's save data as text, with the id of that save.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFUserDataRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUserDataRequest : WCFRequest
    {
        /// <summary>
        /// The contract treats the save as opaque text; it has no structure at this layer.
        /// </summary>
        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string SaveId { get; set; }
    }

    /// <summary>
    /// Lists the clinician's patients by account state.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFUserListRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUserListRequest : WCFRequest
    {
        /// <summary>
        /// An omitted member leaves 0, which is Active, so the default listing leaves out
        /// deactivated accounts.
        /// </summary>
        [DataMember]
        public UserListFilterBy FilterBy { get; set; }

        /// <summary>
        /// The admin screen's filter list is in this order and is cast straight to it.
        /// </summary>
        [DataContract(Name = "WCFUserListRequest.UserListFilterBy", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
        public enum UserListFilterBy
        {
            /// <summary>
            /// The admin screen casts list positions to these numbers, while the wire carries the
            /// member names. Renumbering a member breaks the cast, and renaming one breaks the
            /// contract.
            /// </summary>
            [EnumMember]
            Active = 0,
            [EnumMember]
            Deactivated = 1,
            [EnumMember]
            All = 2
        }
    }

    /// <summary>
    /// Asks for the play sessions the game does not hold yet.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFPlayDataRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFPlayDataRequest : WCFRequest
    {
        /// <summary>
        /// This pairs with WCFPlayDataResponse, whose HasMoreData flag says that another page
        /// remains.
        /// </summary>
        [DataMember]
        public string[] KnownPlaySessionIds { get; set; }
    }

    /// <summary>
    /// Wraps one WCFPainData instead of repeating its fields, so the same type also serves
    /// WCFPainDataResponse's array.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFLogPainDataRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFLogPainDataRequest : WCFRequest
    {
        [DataMember]
        public WCFPainData PainData { get; set; }
    }

    /// <summary>
    /// One pain rating: its level, the body area and what the user said.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFPainData", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFPainData
    {
        [DataMember]
        public int PainLevel { get; set; }

        [DataMember]
        public string PainArea { get; set; }

        /// <summary>
        /// DataContractSerializer writes a DateTime with its Kind. A Utc value gets a trailing "Z",
        /// a Local value gets its offset, and an Unspecified value gets neither, so the UTC in the
        /// name holds only if callers set Kind to Utc.
        /// </summary>
        [DataMember]
        public DateTime DateTimeUTC { get; set; }

        [DataMember]
        public string SpokenSentence { get; set; }
    }

    /// <summary>
    /// One message of an AI agent conversation, with where it came from.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFLogConversationMessageRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFLogConversationMessageRequest : WCFRequest
    {
        /// <summary>
        /// The client supplies this Guid, so the message's id exists before the portal sees it.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// false marks a turn by the user, true a turn by the agent.
        /// </summary>
        [DataMember]
        public bool IsAgent { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Nullable so that a message tied to no prompt can say so. Its int type matches
        /// WCFTelmeViaMasterPromptResponse.Id.
        /// </summary>
        [DataMember]
        public int? MasterPromptId { get; set; }

        [DataMember]
        public string AgentId { get; set; }

        [DataMember]
        public string FlaggedByUser { get; set; }

        /// <summary>
        /// String ids, the same type as WCFAIMemory.MemoryId.
        /// </summary>
        [DataMember]
        public string[] MemoryIds { get; set; }

        /// <summary>
        /// Each provider and model field is free text, so the contract accepts any name without an
        /// enum change.
        /// </summary>
        [DataMember]
        public string SttProvider { get; set; }

        [DataMember]
        public string TextGenProvider { get; set; }

        [DataMember]
        public string ModelId { get; set; }

        [DataMember]
        public string TtsProvider { get; set; }

        [DataMember]
        public string TtsVoice { get; set; }

        /// <summary>
        /// JSON carried as a string, so the serializer never parses it.
        /// </summary>
        [DataMember]
        public string DiagnosticsJson { get; set; }
    }

    /// <summary>
    /// Carries nothing beyond its base class; the operation it is sent to gives it its meaning.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFSetTelmeViaGoalRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetTelmeViaGoalRequest : WCFRequest
    {
    }

    /// <summary>
    /// Carries only the preference, the one field V3 adds, so it can be sent without the rest of
    /// the profile.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFSetAIFeaturePreferenceRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetAIFeaturePreferenceRequest : WCFRequest
    {
        [DataMember]
        public AIFeaturePreference AIFeaturePreference { get; set; }
    }

    /// <summary>
    /// Reports a purchase made in the device's store; the portal checks it before it counts.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFAppleSubscriptionRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFAppleSubscriptionRequest : WCFRequest
    {
        [DataMember]
        public PaidSubscriptionStatus PaidSubscriptionStatus { get; set; }

        [DataMember]
        public PaidSubscriptionPlan PaidSubscriptionPlan { get; set; }

        /// <summary>
        /// Not nullable: an omitted member deserializes as DateTime.MinValue, not as null.
        /// </summary>
        [DataMember]
        public DateTime RenewalDate { get; set; }

        [DataMember]
        public string TransactionId { get; set; }

        /// <summary>
        /// Separates the first purchase from a renewal, which share the other fields.
        /// </summary>
        [DataMember]
        public bool IsInitialPurchase { get; set; }

        [DataMember]
        public DiscountCode AppliedDiscountCode { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFSetPromoCodeRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetPromoCodeRequest : WCFRequest
    {
        [DataMember]
        public string PromoCode { get; set; }
    }

    /// <summary>
    /// Completes a new account's registration.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFSetNameRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetNameRequest : WCFRequest
    {
        /// <summary>
        /// Names arrive here, not in WCFFullSignUpRequest, which carries only e-mail, passwords and
        /// language.
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string ReferralSource { get; set; }

        [DataMember]
        public string PromoCode { get; set; }

        /// <summary>
        /// A string id; WCFTimeZoneResponse also keys its zones by string.
        /// </summary>
        [DataMember]
        public string TimeZone { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFSetLastReviewRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetLastReviewRequest : WCFRequest
    {
        /// <summary>
        /// Not nullable, so an omitted member deserializes as DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFSetGettingStartedShownRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetGettingStartedShownRequest : WCFRequest
    {
        [DataMember]
        public bool GettingStartedShown { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFSetPlayingSideAndStanceRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetPlayingSideAndStanceRequest : WCFRequest
    {
        /// <summary>
        /// The same two enums appear on WCFUser as PlayingSide and Stance.
        /// </summary>
        [DataMember]
        public SimpleSide PlayingSide { get; set; }

        [DataMember]
        public SimpleStance Stance { get; set; }
    }

    /// <summary>
    /// Has no members of its own; the operation alone says what to do.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFResendInvitationRequest", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFResendInvitationRequest : WCFRequest
    {
    }
}
