namespace Fenrotor.Gateway.ChasePaymentech.PaymentechService
{
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExpressResponseCode", Namespace="urn:ws.paymentech.net/PaymentechGateway")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ExpressResponseCode {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_1000,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        @_1003,
    }
}
