namespace OBTENEX.Portal.Contract.WCFModels {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFConfiguration", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFConfiguration : object {
        
        private string CodeField;
        
        private string NameField;
        
        private string TextListField;
        
        private string TooltipListField;
        
        private string TypeOfControlField;
        
        private string ValueListField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TextList {
            get {
                return this.TextListField;
            }
            set {
                this.TextListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TooltipList {
            get {
                return this.TooltipListField;
            }
            set {
                this.TooltipListField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TypeOfControl {
            get {
                return this.TypeOfControlField;
            }
            set {
                this.TypeOfControlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ValueList {
            get {
                return this.ValueListField;
            }
            set {
                this.ValueListField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFLevel", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFLevel : object {
        
        private string[] CoordsField;
        
        private System.Nullable<int> DifficultyField;
        
        private WCFLevelConfiguration[] LevelConfigurationsField;
        
        private int LevelIdField;
        
        private int NumberField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Coords {
            get {
                return this.CoordsField;
            }
            set {
                this.CoordsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Difficulty {
            get {
                return this.DifficultyField;
            }
            set {
                this.DifficultyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFLevelConfiguration[] LevelConfigurations {
            get {
                return this.LevelConfigurationsField;
            }
            set {
                this.LevelConfigurationsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LevelId {
            get {
                return this.LevelIdField;
            }
            set {
                this.LevelIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Number {
            get {
                return this.NumberField;
            }
            set {
                this.NumberField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFLevelResult", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFLevelResult : object {
        
        private string[] CoordsField;
        
        private bool IsPartialField;
        
        private int LevelIdField;
        
        private WCFMetric[] MetricsField;
        
        private int OrderField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Coords {
            get {
                return this.CoordsField;
            }
            set {
                this.CoordsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPartial {
            get {
                return this.IsPartialField;
            }
            set {
                this.IsPartialField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LevelId {
            get {
                return this.LevelIdField;
            }
            set {
                this.LevelIdField = value;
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
        public int Order {
            get {
                return this.OrderField;
            }
            set {
                this.OrderField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFModuleConfigOption", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFModuleConfigOption : object {
        
        private string TextField;
        
        private string ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFRomArmCalibration", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFRomArmCalibration : object {
        
        private double ForwardField;
        
        private double ForwardFromShoulderField;
        
        private double LeftField;
        
        private double LeftFromShoulderField;
        
        private double RightField;
        
        private double RightFromShoulderField;
        
        private WCFRomCalibration.RomCalibrationSide SideField;
        
        private double UpField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Forward {
            get {
                return this.ForwardField;
            }
            set {
                this.ForwardField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ForwardFromShoulder {
            get {
                return this.ForwardFromShoulderField;
            }
            set {
                this.ForwardFromShoulderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Left {
            get {
                return this.LeftField;
            }
            set {
                this.LeftField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double LeftFromShoulder {
            get {
                return this.LeftFromShoulderField;
            }
            set {
                this.LeftFromShoulderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Right {
            get {
                return this.RightField;
            }
            set {
                this.RightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double RightFromShoulder {
            get {
                return this.RightFromShoulderField;
            }
            set {
                this.RightFromShoulderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFRomCalibration.RomCalibrationSide Side {
            get {
                return this.SideField;
            }
            set {
                this.SideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Up {
            get {
                return this.UpField;
            }
            set {
                this.UpField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFRomBilateralCalibration", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFRomBilateralCalibration : object {
        
        private double LowerField;
        
        private double MiddleField;
        
        private WCFRomCalibration.RomCalibrationSide SideField;
        
        private double UpperField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Lower {
            get {
                return this.LowerField;
            }
            set {
                this.LowerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Middle {
            get {
                return this.MiddleField;
            }
            set {
                this.MiddleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public WCFRomCalibration.RomCalibrationSide Side {
            get {
                return this.SideField;
            }
            set {
                this.SideField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Upper {
            get {
                return this.UpperField;
            }
            set {
                this.UpperField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WCFRoundResult", Namespace="http://schemas.datacontract.org/2004/07/OBTENEX.Portal.Contract.WCFModels")]
    [System.SerializableAttribute()]
    public class WCFRoundResult : object {
        
        private WCFMetric[] MetricsField;
        
        private bool PartialRoundField;
        
        private WCFLevelConfiguration[] RoundConfigurationListField;
        
        private int RoundIdField;
        
        private int SessionIdField;
        
        private WCFTimeInStance[] TimesInStancesField;
        
        private string UsedSideField;
        
        private string UsedStanceField;
        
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
        public int RoundId {
            get {
                return this.RoundIdField;
            }
            set {
                this.RoundIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SessionId {
            get {
                return this.SessionIdField;
            }
            set {
                this.SessionIdField = value;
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
}
