/*
 * Declares the replies and shared value types the portal sends back. Most replies derive from
 * WCFPingResponse and add one payload. The sign-up, program, difficulty and level replies derive
 * from WCFResponse instead. WCFUser is the main account payload and appears singly or in
 * WCFUserListResponse's array. Value types such as WCFAIMemory, WCFMetric and WCFPainData carry no
 * base class and are nested inside the replies. As in the request file, fixed contract names keep
 * the wire format stable, and members are written in alphabetical order.
 */
using System;
using System.Runtime.Serialization;
using OBTENEX.Portal.Lib;

namespace OBTENEX.Portal.Contract.WCFModels
{
    /// <summary>
    /// A portal account as the portal sends it: who it is, what it may do, and its exercise settings.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFUser", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUser
    {
        /// <summary>
        /// Two identifiers travel side by side, a numeric Id and a string InternalId; nothing here
        /// ties one to the other.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string InternalId { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Text here, although sign-up sends the language as a Culture enum.
        /// </summary>
        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string TimeZone { get; set; }

        /// <summary>
        /// Nullable, so an unset value is written as a nil element instead of the enum's 0 member.
        /// </summary>
        [DataMember]
        public Gender? Gender { get; set; }

        [DataMember]
        public DateTime? Birthdate { get; set; }

        [DataMember]
        public string AuthCookie { get; set; }

        /// <summary>
        /// A single mode. The enum's own comment says an address may have several, which CheckEmail
        /// lists.
        /// </summary>
        [DataMember]
        public LoginMode LoginMode { get; set; }

        [DataMember]
        public bool HasCredentials { get; set; }

        [DataMember]
        public bool AgreedToTermsOfService { get; set; }

        [DataMember]
        public bool IsRegistrationComplete { get; set; }

        /// <summary>
        /// The portal decides each Can flag; when a flag is false, the contract carries no reason.
        /// </summary>
        [DataMember]
        public bool CanEnableIndependentAccess { get; set; }

        [DataMember]
        public bool CanDisableIndependentAccess { get; set; }

        [DataMember]
        public bool CanEditCredentials { get; set; }

        [DataMember]
        public bool CanResendInvite { get; set; }

        [DataMember]
        public bool CanDeactivateUserAccount { get; set; }

        [DataMember]
        public bool CanReactivateAccount { get; set; }

        [DataMember]
        public bool CanDeleteAccount { get; set; }

        [DataMember]
        public AssessmentFrequency AssessmentFrequency { get; set; }

        [DataMember]
        public bool InitialAssessmentRequired { get; set; }

        [DataMember]
        public SimpleSide PlayingSide { get; set; }

        [DataMember]
        public SimpleStance Stance { get; set; }

        /// <summary>
        /// One value per side, matching WCFRomCalibration.RomCalibrationSide's Left and Right.
        /// </summary>
        [DataMember]
        public SimpleRangeOfMotion RangeOfMotionLeft { get; set; }

        [DataMember]
        public SimpleRangeOfMotion RangeOfMotionRight { get; set; }

        /// <summary>
        /// Not nullable, unlike the review date below, so an unset value travels as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime? LastAppleReviewRequest { get; set; }

        /// <summary>
        /// The time and save id of the last data sync travel together with the user record.
        /// </summary>
        [DataMember]
        public DateTime LastUserDataSync { get; set; }

        [DataMember]
        public string LastUserDataSyncSaveId { get; set; }

        [DataMember]
        public DiscountCode AppliedDiscountCode { get; set; }

        [DataMember]
        public bool GettingStartedShown { get; set; }

        /// <summary>
        /// A yes/no flag and the fuller preference both travel; the contract does not derive one
        /// from the other.
        /// </summary>
        [DataMember]
        public bool AIFeaturesEnabled { get; set; }

        [DataMember]
        public AIFeaturePreference AIFeaturePreference { get; set; }
    }

    /// <summary>
    /// The user's last saved data as text; null Data means nothing was saved yet.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFUserData", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUserData
    {
        /// <summary>
        /// A null string is written as a nil element, so the reader can tell "never saved" apart
        /// from an empty save.
        /// </summary>
        [DataMember]
        public string Data { get; set; }
    }

    /// <summary>
    /// The sign-up's field errors, and the login that follows a successful sign-up.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFFullSignUpResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFFullSignUpResponse : WCFResponse
    {
        /// <summary>
        /// Returned only after a successful sign-up, so it carries the same result an ordinary
        /// sign-in would.
        /// </summary>
        [DataMember]
        public WCFLoginResponse LoginResponse { get; set; }

        /// <summary>
        /// Errors are grouped per form field, each as a code array beside a text array, so a client
        /// can mark the right input.
        /// </summary>
        [DataMember]
        public FormValidationErrorCodes[] EmailErrors { get; set; }

        [DataMember]
        public string[] EmailErrorMessages { get; set; }

        [DataMember]
        public FormValidationErrorCodes[] PasswordErrors { get; set; }

        [DataMember]
        public string[] PasswordErrorMessages { get; set; }

        [DataMember]
        public FormValidationErrorCodes[] ConfirmationPasswordErrors { get; set; }

        [DataMember]
        public string[] ConfirmationPasswordErrorMessages { get; set; }

        /// <summary>
        /// Sign-up level errors are kept apart from the three field groups.
        /// </summary>
        [DataMember]
        public FormValidationErrorCodes[] SignUpErrors { get; set; }

        [DataMember]
        public string[] SignUpErrorMessages { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFSSOUserVerifyResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFSSOUserVerifyResponse : WCFPingResponse
    {
        /// <summary>
        /// An omitted member reads as false, so a reply without it means no match.
        /// </summary>
        [DataMember]
        public bool MatchesUser { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFUserDataResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUserDataResponse : WCFPingResponse
    {
        [DataMember]
        public WCFUserData UserData { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFUserListResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFUserListResponse : WCFPingResponse
    {
        /// <summary>
        /// Which accounts appear depends on the request's FilterBy.
        /// </summary>
        [DataMember]
        public WCFUser[] UserList { get; set; }
    }

    /// <summary>
    /// One page of play sessions; HasMoreData asks for the next page.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFPlayDataResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFPlayDataResponse : WCFPingResponse
    {
        /// <summary>
        /// When HasMoreData is true, more sessions remain beyond this page.
        /// </summary>
        [DataMember]
        public WCFHomeResult[] Data { get; set; }

        [DataMember]
        public bool HasMoreData { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFPainDataResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFPainDataResponse : WCFPingResponse
    {
        /// <summary>
        /// The same WCFPainData type that WCFLogPainDataRequest sends, so logged and listed entries
        /// share one shape.
        /// </summary>
        [DataMember]
        public WCFPainData[] Data { get; set; }
    }

    /// <summary>
    /// The AI agent's master prompt and its version.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFTelmeViaMasterPromptResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFTelmeViaMasterPromptResponse : WCFPingResponse
    {
        /// <summary>
        /// The version number is sent with the prompt text, and its int type matches
        /// WCFLogConversationMessageRequest.MasterPromptId.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Prompt { get; set; }
    }

    /// <summary>
    /// Carries only what its base class holds.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFTelmeViaGoalResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFTelmeViaGoalResponse : WCFPingResponse
    {
    }

    /// <summary>
    /// Carries only what its base class holds; the list of memories comes in
    /// WCFAIMemoryListResponse.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFAIMemoryResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFAIMemoryResponse : WCFPingResponse
    {
    }

    [Serializable]
    [DataContract(Name = "WCFAIMemoryListResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFAIMemoryListResponse : WCFPingResponse
    {
        /// <summary>
        /// DataContractSerializer writes a List the same way as an array, so a client may read it
        /// as either.
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<WCFAIMemory> Memories { get; set; }
    }

    /// <summary>
    /// One stored AI memory: its slot, id and text, as WCFSetAIMemoryRequest sends them.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFAIMemory", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFAIMemory
    {
        /// <summary>
        /// An int slot beside a string id, so a slot can be named without knowing the memory's id.
        /// </summary>
        [DataMember]
        public int SlotId { get; set; }

        [DataMember]
        public string MemoryId { get; set; }

        [DataMember]
        public string Data { get; set; }
    }

    /// <summary>
    /// Time zones by id, each with its display name and offset.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFTimeZoneResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFTimeZoneResponse : WCFPingResponse
    {
        /// <summary>
        /// Written as a list of key/value entries. Tuple has no data contract of its own and
        /// travels by its fields, while TimeSpan is written as an xs:duration, for example a
        /// five-hour offset west of UTC as "-PT5H".
        /// </summary>
        [DataMember]
        public System.Collections.Generic.Dictionary<string, Tuple<string, TimeSpan>> TimeZones { get; set; }
    }

    /// <summary>
    /// Has no members of its own; the result is carried by WCFResponse.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFProgramResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFProgramResponse : WCFResponse
    {
    }

    /// <summary>
    /// One level setting as a free-form type and value pair.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFLevelConfiguration", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFLevelConfiguration
    {
        /// <summary>
        /// Both fields are text, so a number travels as its string form and the reader parses it by
        /// Type.
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    [Serializable]
    [DataContract(Name = "WCFRomCalibration", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFRomCalibration
    {
        /// <summary>
        /// The contract name includes the outer class, matching the nesting in C#.
        /// </summary>
        [DataContract(Name = "WCFRomCalibration.RomCalibrationSide", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
        public enum RomCalibrationSide
        {
            [EnumMember]
            Left = 0,
            [EnumMember]
            Right = 1
        }
    }

    /// <summary>
    /// Declares a contract type with no members.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFTimeInStance", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFTimeInStance
    {
    }

    [Serializable]
    [DataContract(Name = "WCFBadgeProgress", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFBadgeProgress
    {
        [DataMember]
        public BadgeCategory Category { get; set; }

        /// <summary>
        /// Whole seconds in an int, so it holds up to int.MaxValue, about 68 years.
        /// </summary>
        [DataMember]
        public int TimeEarnedSeconds { get; set; }
    }

    /// <summary>
    /// One result metric; Value and ValueMax are text, Unit the unit's portal name.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFMetric", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFMetric
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Text, so the value keeps whatever formatting the sender chose, and ValueMax gives its
        /// upper bound in the same form.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string ValueMax { get; set; }

        [DataMember]
        public string Unit { get; set; }
    }

    /// <summary>
    /// Has no members of its own; the result is carried by WCFResponse.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFCalculateDifficultyResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFCalculateDifficultyResponse : WCFResponse
    {
    }

    /// <summary>
    /// Has no members of its own; the result is carried by WCFResponse.
    /// </summary>
    [Serializable]
    [DataContract(Name = "WCFGenerateLevelByDifficultyResponse", Namespace = "http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    public class WCFGenerateLevelByDifficultyResponse : WCFResponse
    {
    }
}
