/*
 * Declares the reply data contracts for a WCF service, which DataContractSerializer writes and
 * reads under one shared contract namespace. WCFResponse is the root and carries the outcome every
 * reply shares: ErrorCode, Message and Success. WCFPingResponse extends it with token,
 * subscription and user state, and each of the other shown classes extends WCFPingResponse with
 * per-field validation arrays or with data specific to one operation. The KnownType lists on the
 * two base classes let a reply declared as a base type carry any listed subclass and arrive as
 * that subclass. Every property is a plain accessor over a private backing field, so the only
 * logic is the ToString override on WCFEnableIndependentAccessResponse.
 */
namespace OBTENEX.Portal.Contract.WCFModels {
    
    
    // Middle layer of the hierarchy: each shown subclass inherits these sixteen members, and
    // DataContractSerializer writes them after WCFResponse's members and before the subclass's
    // own. The KnownType list must name every subclass that can travel where WCFPingResponse is
    // the declared type. A subclass left out of it is rejected when serializing and has its type
    // name go unrecognized when deserializing. A new subclass that may travel under either base
    // type must therefore be added here and on WCFResponse. DebuggerStepThrough makes the debugger
    // step over these accessors.
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFPingResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetNameResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse))]
    public class WCFPingResponse : OBTENEX.Portal.Contract.WCFModels.WCFResponse {
        
        /// <summary>
        /// Enums are written by member name. If this member is missing from incoming data, the
        /// field keeps the enum's zero value, because DataContractSerializer runs no constructor or
        /// field initializer.
        /// </summary>
        private OBTENEX.Portal.Lib.ActiveSubscriptionType ActiveSubscriptionTypeField;
        
        /// <summary>
        /// EditedUser, ModifiedUser, PlayingUser and User are four independent WCFUser references.
        /// Nothing in this class links them, so any of them may be null regardless of the others,
        /// and readers must null-check each one separately.
        /// </summary>
        private OBTENEX.Portal.Contract.WCFModels.WCFUser EditedUserField;
        
        /// <summary>
        /// A plain bool, so a reply that omits it reads as false, and false cannot be told apart
        /// from a value that was never sent.
        /// </summary>
        private bool IsCyvatixHomeFreeExperienceField;
        
        private OBTENEX.Portal.Contract.WCFModels.WCFUser ModifiedUserField;
        
        private OBTENEX.Portal.Lib.PaidSubscriptionPlan PaidSubscriptionPlanField;
        
        /// <summary>
        /// Nullable, unlike TokenExpiry, so a renewal time that was never set arrives as null
        /// rather than DateTime.MinValue. Readers must check HasValue before using it.
        /// </summary>
        private System.Nullable<System.DateTime> PaidSubscriptionRenewalField;
        
        private OBTENEX.Portal.Lib.PaidSubscriptionRenewalStatus PaidSubscriptionRenewalStatusField;
        
        private OBTENEX.Portal.Lib.PaidSubscriptionStatus PaidSubscriptionStatusField;
        
        private OBTENEX.Portal.Lib.PaidSubscriptionStore PaidSubscriptionStoreField;
        
        private OBTENEX.Portal.Contract.WCFModels.WCFUser PlayingUserField;
        
        private OBTENEX.Portal.Lib.ProductVersionStatus ProductVersionStatusField;
        
        /// <summary>
        /// Reference-type member with no IsRequired flag, so it arrives as null whenever the sender
        /// leaves it unset. Nothing here checks its format or length.
        /// </summary>
        private string TokenField;
        
        /// <summary>
        /// Non-nullable DateTime: when unset it holds DateTime.MinValue instead of an empty value,
        /// so code that compares it with the current time sees it as long past, not as missing.
        /// </summary>
        private System.DateTime TokenExpiryField;
        
        /// <summary>
        /// Nullable like PaidSubscriptionRenewal. Null means no value was set, which is a different
        /// state from a time that has already passed.
        /// </summary>
        private System.Nullable<System.DateTime> TrialExpiryField;
        
        private OBTENEX.Portal.Contract.WCFModels.WCFUser UserField;
        
        /// <summary>
        /// Travels alongside Success and ErrorCode from WCFResponse, but nothing ties them
        /// together, so a reply can carry UserDisabled true with any outcome code.
        /// </summary>
        private bool UserDisabledField;
        
        /// <summary>
        /// No Name or Order is given, so each member keeps its property name on the wire, and
        /// DataContractSerializer writes members alphabetically within each class, base class
        /// first. Renaming a property changes the contract for every peer that reads it.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.ActiveSubscriptionType ActiveSubscriptionType {
            get {
                return this.ActiveSubscriptionTypeField;
            }
            set {
                this.ActiveSubscriptionTypeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUser EditedUser {
            get {
                return this.EditedUserField;
            }
            set {
                this.EditedUserField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCyvatixHomeFreeExperience {
            get {
                return this.IsCyvatixHomeFreeExperienceField;
            }
            set {
                this.IsCyvatixHomeFreeExperienceField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUser ModifiedUser {
            get {
                return this.ModifiedUserField;
            }
            set {
                this.ModifiedUserField = value;
            }
        }
        
        /// <summary>
        /// PaidSubscriptionPlan, PaidSubscriptionRenewalStatus, PaidSubscriptionStatus and
        /// PaidSubscriptionStore are separate enums that travel on their own. This class keeps no
        /// consistency among them or with ActiveSubscriptionType.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.PaidSubscriptionPlan PaidSubscriptionPlan {
            get {
                return this.PaidSubscriptionPlanField;
            }
            set {
                this.PaidSubscriptionPlanField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> PaidSubscriptionRenewal {
            get {
                return this.PaidSubscriptionRenewalField;
            }
            set {
                this.PaidSubscriptionRenewalField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.PaidSubscriptionRenewalStatus PaidSubscriptionRenewalStatus {
            get {
                return this.PaidSubscriptionRenewalStatusField;
            }
            set {
                this.PaidSubscriptionRenewalStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.PaidSubscriptionStatus PaidSubscriptionStatus {
            get {
                return this.PaidSubscriptionStatusField;
            }
            set {
                this.PaidSubscriptionStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.PaidSubscriptionStore PaidSubscriptionStore {
            get {
                return this.PaidSubscriptionStoreField;
            }
            set {
                this.PaidSubscriptionStoreField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUser PlayingUser {
            get {
                return this.PlayingUserField;
            }
            set {
                this.PlayingUserField = value;
            }
        }
        
        /// <summary>
        /// Serialized by member name, so both ends need the same set of enum members. A name the
        /// receiver's enum lacks makes deserialization of the whole reply fail.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.ProductVersionStatus ProductVersionStatus {
            get {
                return this.ProductVersionStatusField;
            }
            set {
                this.ProductVersionStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Token {
            get {
                return this.TokenField;
            }
            set {
                this.TokenField = value;
            }
        }
        
        /// <summary>
        /// Setting this never touches Token; the two values are stored and sent independently, so a
        /// reply can hold a token with an unset expiry or the reverse.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime TokenExpiry {
            get {
                return this.TokenExpiryField;
            }
            set {
                this.TokenExpiryField = value;
            }
        }
        
        /// <summary>
        /// Left null, this serializes as an explicit nil element, so the receiver also gets null
        /// rather than a default time.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> TrialExpiry {
            get {
                return this.TrialExpiryField;
            }
            set {
                this.TrialExpiryField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUser User {
            get {
                return this.UserField;
            }
            set {
                this.UserField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool UserDisabled {
            get {
                return this.UserDisabledField;
            }
            set {
                this.UserDisabledField = value;
            }
        }
    }
    
    /// <summary>
    /// Adds login modes and a validation result pair to WCFPingResponse. Both base classes list it
    /// as a known type, so it can be returned where either base type is declared and still be read
    /// back as this subclass.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFCheckEmailResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFCheckEmailResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        /// <summary>
        /// Array member: null when unset, while an empty array is a separate state that round-trips
        /// as empty. Callers should handle both before iterating.
        /// </summary>
        private OBTENEX.Portal.Lib.LoginMode[] LoginModesField;
        
        /// <summary>
        /// ValidationErrorMessages and ValidationErrors are two separate arrays, and nothing here
        /// checks that they have the same length or order. Any pairing between their entries is up
        /// to whoever fills them.
        /// </summary>
        private string[] ValidationErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] ValidationErrorsField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.LoginMode[] LoginModes {
            get {
                // The getter returns the stored array reference itself, so a caller that changes
                // its elements changes this reply's data too.
                return this.LoginModesField;
            }
            set {
                this.LoginModesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ValidationErrorMessages {
            get {
                return this.ValidationErrorMessagesField;
            }
            set {
                this.ValidationErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] ValidationErrors {
            get {
                return this.ValidationErrorsField;
            }
            set {
                this.ValidationErrorsField = value;
            }
        }
    }
    
    /// <summary>
    /// Extends WCFPingResponse with a login outcome of its own: ResponseCode, a WCFSSOLoginRequest
    /// object and WCFUserData. The reply thus carries two outcome fields typed by different enums,
    /// ResponseCode here and ErrorCode from WCFResponse, and this class does not keep them in step.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFLoginResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFLoginResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        /// <summary>
        /// A request-type contract held inside a reply. Because it is a DataMember, it is
        /// serialized in full with the rest of the reply whenever it is set.
        /// </summary>
        private OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest RequestField;
        
        /// <summary>
        /// Defaults to the zero value of LoginResponseCodes when omitted, independently of Success.
        /// </summary>
        private OBTENEX.Portal.Lib.LoginResponseCodes ResponseCodeField;
        
        /// <summary>
        /// WCFUserData is a different type from the WCFUser values inherited from WCFPingResponse,
        /// and a single reply can carry both.
        /// </summary>
        private OBTENEX.Portal.Contract.WCFModels.WCFUserData UserDataField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest Request {
            get {
                return this.RequestField;
            }
            set {
                this.RequestField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.LoginResponseCodes ResponseCode {
            get {
                return this.ResponseCodeField;
            }
            set {
                this.ResponseCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUserData UserData {
            get {
                return this.UserDataField;
            }
            set {
                this.UserDataField = value;
            }
        }
    }
    
    /// <summary>
    /// Reports validation for five inputs: first name, last name, promo code, referral source and
    /// time zone. Each input has its own pair of arrays, one of messages and one of
    /// FormValidationErrorCodes, so errors can be matched to the input they belong to.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFSetNameResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSetNameResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        /// <summary>
        /// As with the other pairs, nothing keeps the message array and the code array the same
        /// length or order. A null array and an empty one are both possible.
        /// </summary>
        private string[] FirstNameErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] FirstNameErrorsField;
        
        private string[] LastNameErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] LastNameErrorsField;
        
        private string[] PromoCodeErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] PromoCodeErrorsField;
        
        private string[] ReferralSourceErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] ReferralSourceErrorsField;
        
        private string[] TimeZoneErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] TimeZoneErrorsField;
        
        /// <summary>
        /// These members share names with properties on WCFCreateEditUserResponse, but the two are
        /// separate members of sibling classes. Changing one here does not change the other.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] FirstNameErrorMessages {
            get {
                return this.FirstNameErrorMessagesField;
            }
            set {
                this.FirstNameErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] FirstNameErrors {
            get {
                return this.FirstNameErrorsField;
            }
            set {
                this.FirstNameErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] LastNameErrorMessages {
            get {
                return this.LastNameErrorMessagesField;
            }
            set {
                this.LastNameErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] LastNameErrors {
            get {
                return this.LastNameErrorsField;
            }
            set {
                this.LastNameErrorsField = value;
            }
        }
        
        /// <summary>
        /// Any checks on the promo code's content happen elsewhere; this class only carries
        /// whatever arrays the sender set.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] PromoCodeErrorMessages {
            get {
                return this.PromoCodeErrorMessagesField;
            }
            set {
                this.PromoCodeErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] PromoCodeErrors {
            get {
                return this.PromoCodeErrorsField;
            }
            set {
                this.PromoCodeErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ReferralSourceErrorMessages {
            get {
                return this.ReferralSourceErrorMessagesField;
            }
            set {
                this.ReferralSourceErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] ReferralSourceErrors {
            get {
                return this.ReferralSourceErrorsField;
            }
            set {
                this.ReferralSourceErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] TimeZoneErrorMessages {
            get {
                return this.TimeZoneErrorMessagesField;
            }
            set {
                this.TimeZoneErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] TimeZoneErrors {
            get {
                return this.TimeZoneErrorsField;
            }
            set {
                this.TimeZoneErrorsField = value;
            }
        }
    }
    
    // Root contract for every reply type here, holding the outcome shared by all of them. Its
    // KnownType list names WCFPingResponse itself plus four types that WCFPingResponse's list does
    // not, so a member or operation typed as WCFResponse can carry any of them. A reply type
    // missing from this list cannot be sent under a WCFResponse declaration.
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPingResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFLoginResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetNameResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaGoalResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFAIMemoryListResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPainDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserListResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTimeZoneResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTelmeViaMasterPromptResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFProgramResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCalculateDifficultyResponse))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFGenerateLevelByDifficultyResponse))]
    public class WCFResponse {
        
        // Defaults to NONE (0) when absent or never set, because enum fields start at zero and
        // deserialization runs no initializer.
        private ErrorCodes ErrorCodeField;
        
        // Free text, null when unset. It is not tied to ErrorCode, so a reply may carry a message
        // with NONE or a code with no message.
        private string MessageField;
        
        // Defaults to false, so a sender that never sets it produces a reply that reads as failed
        // even when ErrorCode is NONE.
        private bool SuccessField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ErrorCodes ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool Success {
            get {
                return this.SuccessField;
            }
            set {
                this.SuccessField = value;
            }
        }
        
        // Nested enum whose contract name is given as WCFResponse.ErrorCodes. Every member carries
        // EnumMember, which makes DataContractSerializer write the member name, not the number.
        // Renaming a member therefore breaks peers even if its number stays the same, and an int
        // with no matching member, for example (ErrorCodes)15, makes serialization throw.
        [global::System.SerializableAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFResponse.ErrorCodes", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
        public enum ErrorCodes : int {
            
            /// <summary>
            /// NONE is the zero value, so it is what an ErrorCode that was omitted or never set
            /// reads as.
            /// </summary>
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            NONE = 0,
            
            /// <summary>
            /// Numbers run from 0 to 14 with no gaps. They matter only inside the program, because
            /// the wire form is the name.
            /// </summary>
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            ERROR = 1,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            FORBIDDEN = 2,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            INVALID_REQUEST = 3,
            
            /// <summary>
            /// The wire form of this member is its name exactly as spelled here, so both ends must
            /// match it character for character.
            /// </summary>
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            UNKOWN_PATIENT = 4,
            
            /// <summary>
            /// This is the single reply-level code, separate from the per-input
            /// FormValidationErrorCodes arrays that subclasses carry. A reply may set either, both
            /// or neither.
            /// </summary>
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            VAILDATION_ERROR = 5,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            PAID_USER_NOT_PERMITTED = 6,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            TOKEN_EXPIRED = 7,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            MAINTENANCE = 8,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            AUTHENTICATION = 9,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            PAYMENT_REQUIRED = 10,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            ALREADY_UPDATED = 11,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            NOT_FOUND = 12,
            
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            ONLY_ONE_STATUS_OVERRIDE_POSSIBLE = 13,
            
            /// <summary>
            /// The highest member. A code appended after it would take 15, and it must exist on
            /// both ends before any sender uses it, or the receiver fails to deserialize the reply.
            /// </summary>
            [global::System.Runtime.Serialization.EnumMemberAttribute()]
            PATIENT_ACCOUNT_STATUS_UPDATED = 14,
        }
    }
}
namespace OBTENEX.Portal.Contract.WCFModels {
    
    
    /// <summary>
    /// Reports validation for eight inputs: assessment frequency, birth date, email, first name,
    /// internal id, last name, time zone and user language. Each input has a message array and a
    /// FormValidationErrorCodes array, and the reply also carries a CreatedUser result.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFCreateEditUserResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFCreateEditUserResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        private string[] AssessmentFrequencyErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] AssessmentFrequencyErrorsField;
        
        private string[] BirthDateErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] BirthDateErrorsField;
        
        /// <summary>
        /// One more WCFUser alongside the four inherited from WCFPingResponse. This class does not
        /// decide which of them the sender fills, so readers must null-check each one.
        /// </summary>
        private OBTENEX.Portal.Contract.WCFModels.WCFUser CreatedUserField;
        
        private string[] EmailErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] EmailErrorsField;
        
        private string[] FirstNameErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] FirstNameErrorsField;
        
        private string[] InternalIdErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] InternalIdErrorsField;
        
        private string[] LastNameErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] LastNameErrorsField;
        
        private string[] TimeZoneErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] TimeZoneErrorsField;
        
        private string[] UserLanguageErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] UserLanguageErrorsField;
        
        /// <summary>
        /// Like every array member here, this is null when unset and is sent as an explicit nil
        /// element. An empty array is sent as empty.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] AssessmentFrequencyErrorMessages {
            get {
                return this.AssessmentFrequencyErrorMessagesField;
            }
            set {
                this.AssessmentFrequencyErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] AssessmentFrequencyErrors {
            get {
                return this.AssessmentFrequencyErrorsField;
            }
            set {
                this.AssessmentFrequencyErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] BirthDateErrorMessages {
            get {
                return this.BirthDateErrorMessagesField;
            }
            set {
                this.BirthDateErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] BirthDateErrors {
            get {
                return this.BirthDateErrorsField;
            }
            set {
                this.BirthDateErrorsField = value;
            }
        }
        
        /// <summary>
        /// Setting this does not touch the inherited EditedUser or ModifiedUser; each reference is
        /// stored and serialized separately.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Contract.WCFModels.WCFUser CreatedUser {
            get {
                return this.CreatedUserField;
            }
            set {
                this.CreatedUserField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] EmailErrorMessages {
            get {
                return this.EmailErrorMessagesField;
            }
            set {
                this.EmailErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] EmailErrors {
            get {
                return this.EmailErrorsField;
            }
            set {
                this.EmailErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] FirstNameErrorMessages {
            get {
                return this.FirstNameErrorMessagesField;
            }
            set {
                this.FirstNameErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] FirstNameErrors {
            get {
                return this.FirstNameErrorsField;
            }
            set {
                this.FirstNameErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] InternalIdErrorMessages {
            get {
                return this.InternalIdErrorMessagesField;
            }
            set {
                this.InternalIdErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] InternalIdErrors {
            get {
                return this.InternalIdErrorsField;
            }
            set {
                this.InternalIdErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] LastNameErrorMessages {
            get {
                return this.LastNameErrorMessagesField;
            }
            set {
                this.LastNameErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] LastNameErrors {
            get {
                return this.LastNameErrorsField;
            }
            set {
                this.LastNameErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] TimeZoneErrorMessages {
            get {
                return this.TimeZoneErrorMessagesField;
            }
            set {
                this.TimeZoneErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] TimeZoneErrors {
            get {
                return this.TimeZoneErrorsField;
            }
            set {
                this.TimeZoneErrorsField = value;
            }
        }
        
        /// <summary>
        /// The last pair alphabetically, so with no Order set it is written last among this class's
        /// members.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] UserLanguageErrorMessages {
            get {
                return this.UserLanguageErrorMessagesField;
            }
            set {
                this.UserLanguageErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] UserLanguageErrors {
            get {
                return this.UserLanguageErrorsField;
            }
            set {
                this.UserLanguageErrorsField = value;
            }
        }
    }
    
    /// <summary>
    /// Validation results for two inputs, the password and its confirmation, each with a message
    /// array and a code array. It adds no other data to WCFPingResponse.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFEditLoginInfoResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFEditLoginInfoResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        /// <summary>
        /// ConfirmPassword's arrays are kept apart from Password's, so each input can be flagged on
        /// its own, or both at once.
        /// </summary>
        private string[] ConfirmPasswordErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] ConfirmPasswordErrorsField;
        
        private string[] PasswordErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] PasswordErrorsField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ConfirmPasswordErrorMessages {
            get {
                return this.ConfirmPasswordErrorMessagesField;
            }
            set {
                this.ConfirmPasswordErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] ConfirmPasswordErrors {
            get {
                return this.ConfirmPasswordErrorsField;
            }
            set {
                this.ConfirmPasswordErrorsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] PasswordErrorMessages {
            get {
                return this.PasswordErrorMessagesField;
            }
            set {
                this.PasswordErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] PasswordErrors {
            get {
                return this.PasswordErrorsField;
            }
            set {
                this.PasswordErrorsField = value;
            }
        }
    }

    /// <summary>
    /// Adds a single validated input, Email, to WCFPingResponse, with a message array and a code
    /// array, and overrides ToString to give a short text summary.
    /// </summary>
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="WCFEnableIndependentAccessResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFEnableIndependentAccessResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
        
        private string[] EmailErrorMessagesField;
        
        private OBTENEX.Portal.Lib.FormValidationErrorCodes[] EmailErrorsField;
        
        /// <summary>
        /// Builds a one-line summary from the inherited EditedUser's Email and the lengths of the
        /// two email arrays, never their contents. It is not a DataMember, so it adds nothing to
        /// the serialized form.
        /// </summary>
        public override string ToString()
        {
            // Each part falls back to the text "null" on its own: ?. stops at a null reference and
            // ?? replaces the result. For example, EditedUser null, EmailErrorMessages with two
            // entries and EmailErrors null give "EditedUser:null | EmailErrorMessages:2 |
            // EmailErrors:null".
            return $"EditedUser:{EditedUser?.Email ?? "null"} | EmailErrorMessages:{EmailErrorMessages?.Length.ToString() ?? "null"} | EmailErrors:{EmailErrors?.Length.ToString() ?? "null"}";
        }

        /// <summary>
        /// ToString above reads this property, so renaming or retyping it also means updating that
        /// summary.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] EmailErrorMessages {
            get {
                return this.EmailErrorMessagesField;
            }
            set {
                this.EmailErrorMessagesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.FormValidationErrorCodes[] EmailErrors {
            get {
                return this.EmailErrorsField;
            }
            set {
                this.EmailErrorsField = value;
            }
        }
    }
}
