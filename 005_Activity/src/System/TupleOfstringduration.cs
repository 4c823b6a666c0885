namespace System {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.SerializableAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="TupleOfstringduration", Namespace="http://schemas.datacontract.org/2004/07/System")]
public class TupleOfstringduration {
    
    private string m_Item1Field;
    
    private System.TimeSpan m_Item2Field;
    
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public string m_Item1 {
        get {
            return this.m_Item1Field;
        }
        set {
            this.m_Item1Field = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public System.TimeSpan m_Item2 {
        get {
            return this.m_Item2Field;
        }
        set {
            this.m_Item2Field = value;
        }
    }
}
}
