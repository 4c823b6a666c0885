namespace OBTENEX.Portal.Contract.WCFModels {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFSetExerciseOptionsRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFSetExerciseOptionsRequest : WCFRequest {
        
        private OBTENEX.Portal.Lib.SimpleSide PlayingSideField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeftField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRightField;
        
        private OBTENEX.Portal.Lib.SimpleStance StanceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleSide PlayingSide {
            get {
                return this.PlayingSideField;
            }
            set {
                this.PlayingSideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeft {
            get {
                return this.RangeOfMotionLeftField;
            }
            set {
                this.RangeOfMotionLeftField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRight {
            get {
                return this.RangeOfMotionRightField;
            }
            set {
                this.RangeOfMotionRightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleStance Stance {
            get {
                return this.StanceField;
            }
            set {
                this.StanceField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFSetAIMemoryRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFSetAIMemoryRequest : WCFRequest {
        
        private string DataField;
        
        private string MemoryIdField;
        
        private int SlotIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MemoryId {
            get {
                return this.MemoryIdField;
            }
            set {
                this.MemoryIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SlotId {
            get {
                return this.SlotIdField;
            }
            set {
                this.SlotIdField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFTimeSession", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFTimeSession : WCFRequest {
        
        private System.DateTime EndTimeField;
        
        private string SceneField;
        
        private System.DateTime StartTimeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime EndTime {
            get {
                return this.EndTimeField;
            }
            set {
                this.EndTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Scene {
            get {
                return this.SceneField;
            }
            set {
                this.SceneField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime StartTime {
            get {
                return this.StartTimeField;
            }
            set {
                this.StartTimeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFJSOResult", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFJSOResult : WCFRequest {
        
        private System.DateTime EndTimeField;
        
        private WCFMetric[] MetricsField;
        
        private OBTENEX.Portal.Lib.ModuleTypeVersions ModuleTypeField;
        
        private bool PartialRoundField;
        
        private WCFLevelConfiguration[] RoundConfigurationListField;
        
        private System.DateTime StartTimeField;
        
        private WCFTimeInStance[] TimesInStancesField;
        
        private string UsedSideField;
        
        private string UsedStanceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime EndTime {
            get {
                return this.EndTimeField;
            }
            set {
                this.EndTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFMetric[] Metrics {
            get {
                return this.MetricsField;
            }
            set {
                this.MetricsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.ModuleTypeVersions ModuleType {
            get {
                return this.ModuleTypeField;
            }
            set {
                this.ModuleTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool PartialRound {
            get {
                return this.PartialRoundField;
            }
            set {
                this.PartialRoundField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFLevelConfiguration[] RoundConfigurationList {
            get {
                return this.RoundConfigurationListField;
            }
            set {
                this.RoundConfigurationListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime StartTime {
            get {
                return this.StartTimeField;
            }
            set {
                this.StartTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFTimeInStance[] TimesInStances {
            get {
                return this.TimesInStancesField;
            }
            set {
                this.TimesInStancesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UsedSide {
            get {
                return this.UsedSideField;
            }
            set {
                this.UsedSideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UsedStance {
            get {
                return this.UsedStanceField;
            }
            set {
                this.UsedStanceField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFHomeResult", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFHomeResult : WCFRequest {
        
        private WCFBadgeProgress[] BadgeProgressField;
        
        private WCFLevelConfiguration[] ConfigurationListField;
        
        private int DifficultyField;
        
        private System.DateTime EndTimeField;
        
        private WCFMetric[] MetricsField;
        
        private OBTENEX.Portal.Lib.ModuleTypeVersions ModuleTypeField;
        
        private string PlaySessionIdField;
        
        private int ScoreVersionField;
        
        private System.DateTime StartTimeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFBadgeProgress[] BadgeProgress {
            get {
                return this.BadgeProgressField;
            }
            set {
                this.BadgeProgressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFLevelConfiguration[] ConfigurationList {
            get {
                return this.ConfigurationListField;
            }
            set {
                this.ConfigurationListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Difficulty {
            get {
                return this.DifficultyField;
            }
            set {
                this.DifficultyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime EndTime {
            get {
                return this.EndTimeField;
            }
            set {
                this.EndTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFMetric[] Metrics {
            get {
                return this.MetricsField;
            }
            set {
                this.MetricsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.ModuleTypeVersions ModuleType {
            get {
                return this.ModuleTypeField;
            }
            set {
                this.ModuleTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PlaySessionId {
            get {
                return this.PlaySessionIdField;
            }
            set {
                this.PlaySessionIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScoreVersion {
            get {
                return this.ScoreVersionField;
            }
            set {
                this.ScoreVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime StartTime {
            get {
                return this.StartTimeField;
            }
            set {
                this.StartTimeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFSystemSpecs", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFSystemSpecs : WCFRequest {
        
        private string GraphicsDeviceField;
        
        private string GraphicsMemorySizeField;
        
        private string HighestResolutionField;
        
        private string OperatingSystemField;
        
        private string ProcessorField;
        
        private string SystemMemorySizeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GraphicsDevice {
            get {
                return this.GraphicsDeviceField;
            }
            set {
                this.GraphicsDeviceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GraphicsMemorySize {
            get {
                return this.GraphicsMemorySizeField;
            }
            set {
                this.GraphicsMemorySizeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HighestResolution {
            get {
                return this.HighestResolutionField;
            }
            set {
                this.HighestResolutionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OperatingSystem {
            get {
                return this.OperatingSystemField;
            }
            set {
                this.OperatingSystemField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Processor {
            get {
                return this.ProcessorField;
            }
            set {
                this.ProcessorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SystemMemorySize {
            get {
                return this.SystemMemorySizeField;
            }
            set {
                this.SystemMemorySizeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFCreateEditUserRequestV2", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(WCFCreateEditUserRequestV3))]
    [System.SerializableAttribute()]
    public partial class WCFCreateEditUserRequestV2 : WCFRequest {
        
        private bool AllowClientLoginField;
        
        private int AssessmentFrequencyField;
        
        private System.DateTime BirthdateField;
        
        private string EmailField;
        
        private string FirstNameField;
        
        private OBTENEX.Portal.Lib.GenderV2 GenderField;
        
        private bool InitialAssessmentRequiredField;
        
        private string InternalIdField;
        
        private OBTENEX.Portal.Lib.Culture LanguageField;
        
        private string LastNameField;
        
        private OBTENEX.Portal.Lib.SimpleSide PlayingSideField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeftField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRightField;
        
        private bool SendInvitationField;
        
        private OBTENEX.Portal.Lib.SimpleStance StanceField;
        
        private string TimeZoneField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowClientLogin {
            get {
                return this.AllowClientLoginField;
            }
            set {
                this.AllowClientLoginField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AssessmentFrequency {
            get {
                return this.AssessmentFrequencyField;
            }
            set {
                this.AssessmentFrequencyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Birthdate {
            get {
                return this.BirthdateField;
            }
            set {
                this.BirthdateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email {
            get {
                return this.EmailField;
            }
            set {
                this.EmailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName {
            get {
                return this.FirstNameField;
            }
            set {
                this.FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.GenderV2 Gender {
            get {
                return this.GenderField;
            }
            set {
                this.GenderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InitialAssessmentRequired {
            get {
                return this.InitialAssessmentRequiredField;
            }
            set {
                this.InitialAssessmentRequiredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InternalId {
            get {
                return this.InternalIdField;
            }
            set {
                this.InternalIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.Culture Language {
            get {
                return this.LanguageField;
            }
            set {
                this.LanguageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName {
            get {
                return this.LastNameField;
            }
            set {
                this.LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleSide PlayingSide {
            get {
                return this.PlayingSideField;
            }
            set {
                this.PlayingSideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeft {
            get {
                return this.RangeOfMotionLeftField;
            }
            set {
                this.RangeOfMotionLeftField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRight {
            get {
                return this.RangeOfMotionRightField;
            }
            set {
                this.RangeOfMotionRightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SendInvitation {
            get {
                return this.SendInvitationField;
            }
            set {
                this.SendInvitationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleStance Stance {
            get {
                return this.StanceField;
            }
            set {
                this.StanceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TimeZone {
            get {
                return this.TimeZoneField;
            }
            set {
                this.TimeZoneField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFEnableIndependentAccessRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(WCFEnableIndependentAccessRequestV2))]
    [System.SerializableAttribute()]
    public partial class WCFEnableIndependentAccessRequest : WCFRequest {
        
        private string EmailField;
        
        private bool SendInviteField;
        
        private bool UseCurrentLoginSettingsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email {
            get {
                return this.EmailField;
            }
            set {
                this.EmailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SendInvite {
            get {
                return this.SendInviteField;
            }
            set {
                this.SendInviteField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseCurrentLoginSettings {
            get {
                return this.UseCurrentLoginSettingsField;
            }
            set {
                this.UseCurrentLoginSettingsField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFEnableIndependentAccessRequestV2", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFEnableIndependentAccessRequestV2 : WCFEnableIndependentAccessRequest {
        
        private int AssessmentFrequencyField;
        
        private bool InitialAssessmentRequiredField;
        
        private OBTENEX.Portal.Lib.SimpleStance StanceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AssessmentFrequency {
            get {
                return this.AssessmentFrequencyField;
            }
            set {
                this.AssessmentFrequencyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InitialAssessmentRequired {
            get {
                return this.InitialAssessmentRequiredField;
            }
            set {
                this.InitialAssessmentRequiredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleStance Stance {
            get {
                return this.StanceField;
            }
            set {
                this.StanceField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFEnableIndependentAccessRequestV3", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFEnableIndependentAccessRequestV3 : WCFRequest {
        
        private int AssessmentFrequencyField;
        
        private string EmailField;
        
        private bool InitialAssessmentRequiredField;
        
        private OBTENEX.Portal.Lib.SimpleSide PlayingSideField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeftField;
        
        private OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRightField;
        
        private OBTENEX.Portal.Lib.SimpleStance StanceField;
        
        private bool UseCurrentLoginSettingsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AssessmentFrequency {
            get {
                return this.AssessmentFrequencyField;
            }
            set {
                this.AssessmentFrequencyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email {
            get {
                return this.EmailField;
            }
            set {
                this.EmailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InitialAssessmentRequired {
            get {
                return this.InitialAssessmentRequiredField;
            }
            set {
                this.InitialAssessmentRequiredField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleSide PlayingSide {
            get {
                return this.PlayingSideField;
            }
            set {
                this.PlayingSideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionLeft {
            get {
                return this.RangeOfMotionLeftField;
            }
            set {
                this.RangeOfMotionLeftField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleRangeOfMotion RangeOfMotionRight {
            get {
                return this.RangeOfMotionRightField;
            }
            set {
                this.RangeOfMotionRightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public OBTENEX.Portal.Lib.SimpleStance Stance {
            get {
                return this.StanceField;
            }
            set {
                this.StanceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseCurrentLoginSettings {
            get {
                return this.UseCurrentLoginSettingsField;
            }
            set {
                this.UseCurrentLoginSettingsField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFEditLoginInfoRequest", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public partial class WCFEditLoginInfoRequest : WCFRequest {
        
        private string NewPasswordField;

        private string NewPasswordConfirmField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NewPassword {
            get {
                return this.NewPasswordField;
            }
            set {
                this.NewPasswordField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NewPasswordConfirm {
            get {
                return this.NewPasswordConfirmField;
            }
            set {
                this.NewPasswordConfirmField = value;
            }
        }
    }
}
