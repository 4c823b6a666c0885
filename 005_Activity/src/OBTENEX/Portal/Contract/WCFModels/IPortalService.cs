namespace OBTENEX.Portal.Contract.WCFModels {
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFBrowserExchangeResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFBrowserExchangeResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
    
    private string ExchangeTokenField;
    
    private System.DateTime ExchangeTokenExpiryField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ExchangeToken {
        get {
            return this.ExchangeTokenField;
        }
        set {
            this.ExchangeTokenField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime ExchangeTokenExpiry {
        get {
            return this.ExchangeTokenExpiryField;
        }
        set {
            this.ExchangeTokenExpiryField = value;
        }
    }
    
    public override string ToString() {
        return string.Format("Success:{0} | HasExchangeToken:{1} | ExchangeTokenExpiry:{2:u}", this.Success, !string.IsNullOrEmpty(this.ExchangeToken), this.ExchangeTokenExpiry);
    }
}

[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCheckEmailRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFLoginRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFFullSignUpRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetNameRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetPlayingSideAndStanceRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetExerciseOptionsRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetPromoCodeRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetLastReviewRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetGettingStartedShownRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetTelmeViaGoalRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetAIMemoryRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFTimeSession))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFJSOResult))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFHomeResult))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSystemSpecs))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFLogPainDataRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserListRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV2))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFCreateEditUserRequestV3))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV2))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEnableIndependentAccessRequestV3))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSetAIFeaturePreferenceRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFResendInvitationRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFEditLoginInfoRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFAppleSubscriptionRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFUserDataRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFLogConversationMessageRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFPlayDataRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSSOUserVerifyRequest))]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(OBTENEX.Portal.Contract.WCFModels.WCFSSOLoginRequest))]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFRequest : object {
    
    private string ApiTokenField;
    
    private int ForUserIdField;
    
    private string InstallationIdField;
    
    private OBTENEX.Portal.Lib.ValvotixApplication ValvotixApplicationField;
    
    private OBTENEX.Portal.Lib.Culture LanguageCodeField;
    
    private System.DateTime LocalTimeField;
    
    private OBTENEX.Portal.Lib.ValvotixPlatform PlatformField;
    
    private int PlayingUserIdField;
    
    private string SessionIdField;
    
    private string VersionField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ApiToken {
        get {
            return this.ApiTokenField;
        }
        set {
            this.ApiTokenField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int ForUserId {
        get {
            return this.ForUserIdField;
        }
        set {
            this.ForUserIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string InstallationId {
        get {
            return this.InstallationIdField;
        }
        set {
            this.InstallationIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Lib.ValvotixApplication ValvotixApplication {
        get {
            return this.ValvotixApplicationField;
        }
        set {
            this.ValvotixApplicationField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Lib.Culture LanguageCode {
        get {
            return this.LanguageCodeField;
        }
        set {
            this.LanguageCodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime LocalTime {
        get {
            return this.LocalTimeField;
        }
        set {
            this.LocalTimeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Lib.ValvotixPlatform Platform {
        get {
            return this.PlatformField;
        }
        set {
            this.PlatformField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int PlayingUserId {
        get {
            return this.PlayingUserIdField;
        }
        set {
            this.PlayingUserIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string SessionId {
        get {
            return this.SessionIdField;
        }
        set {
            this.SessionIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Version {
        get {
            return this.VersionField;
        }
        set {
            this.VersionField = value;
        }
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetitionPlayRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetitionPlayRequest : OBTENEX.Portal.Contract.WCFModels.WCFRequest {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int CompetitionId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Contract.WCFModels.WCFCompetitionParticipant Participant {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PlaySessionId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime StartUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime EndUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int ChallengeLevel {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool WasSeated {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int ScoreVersion {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int Score {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int SuccessfulVolleys {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int BestVolleyStreak {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public decimal AvgHitDifficulty {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool EndedEarly {
        get;
        set;
    }

    public override string ToString() {
        return string.Format("Competition:{0} | PlaySessionId:{1} | Participant:{2} | ", this.CompetitionId, this.PlaySessionId, this.Participant?.ParticipantId) +
            string.Format("Score:{0} | Start:{1:u} | End:{2:u}", this.Score, this.StartUtc, this.EndUtc);
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetitionPlayResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetitionPlayResponse : OBTENEX.Portal.Contract.WCFModels.WCFCompetitionSnapshotResponse {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Outcome {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string RefusalReason {
        get;
        set;
    }

    public override string ToString() {
        return "Outcome:" + this.Outcome + " | RefusalReason:" + this.RefusalReason + " | " + base.ToString();
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetitionSnapshotResponse", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetitionSnapshotResponse : OBTENEX.Portal.Contract.WCFModels.WCFPingResponse {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime AsOfUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Contract.WCFModels.WCFCompetition Competition {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Contract.WCFModels.WCFCompetitionParticipant[] Participants {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public OBTENEX.Portal.Contract.WCFModels.WCFCompetitionPlayRow[] Plays {
        get;
        set;
    }

    public override string ToString() {
        return string.Format("Success:{0} | Competition:{1} | ", this.Success, this.Competition?.CompetitionId.ToString() ?? "none") +
            string.Format("Participants:{0} | Plays:{1} | AsOfUtc:{2:u}", this.Participants?.Length ?? 0, this.Plays?.Length ?? 0, this.AsOfUtc);
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetition", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetition : object {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int CompetitionId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Name {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime StartUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime EndUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime[] DayStartsUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int PlayDurationSeconds {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PublicUrl {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PublicUrlQrPngBase64 {
        get;
        set;
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetitionParticipant", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetitionParticipant : object {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ParticipantId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string DisplayName {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Organization {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool IsHidden {
        get;
        set;
    }
}

[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="WCFCompetitionPlayRow", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
public class WCFCompetitionPlayRow : object {
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PlaySessionId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ParticipantId {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime StartUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime EndUtc {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int Score {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int BestVolleyStreak {
        get;
        set;
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool IsActive {
        get;
        set;
    }
}
}
