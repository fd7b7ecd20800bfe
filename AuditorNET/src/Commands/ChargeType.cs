namespace AuditorNET.Commands {
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.datacontract.org/2004/07/CashRegister")]
    public enum ChargeType {
        
        /// <remarks/>
        PAYMENT,
        
        /// <remarks/>
        CHARGE,
        
        /// <remarks/>
        CREDIT,
    }
}
