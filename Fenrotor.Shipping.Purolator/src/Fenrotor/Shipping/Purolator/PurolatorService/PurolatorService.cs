namespace Fenrotor.Shipping.Purolator.PurolatorService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public enum BillDutiesToParty
    {
        Sender,
        Receiver,
        Buyer
    }

    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    public enum BusinessRelationship
    {
        Related,
        NotRelated
    }

    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    [Serializable]
    public enum CreditCardType
    {
        Visa,
        MasterCard,
        AmericanExpress
    }

    [Serializable, XmlType(Namespace="http://purolator.com/pws/datatypes/v2"), GeneratedCode("System.Xml", "4.7.3190.0")]
    public enum DimensionUnit
    {
        @in,
        cm
    }

    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    [Serializable]
    [GeneratedCode("System.Xml", "4.7.3190.0")]
    public enum DutyCurrency
    {
        CAD,
        USD
    }

    [GeneratedCode("System.Web.Services", "4.7.3190.0")]
    public delegate void GetFullEstimateCompletedEventHandler(object sender, GetFullEstimateCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.7.3190.0")]
    public delegate void GetQuickEstimateCompletedEventHandler(object sender, GetQuickEstimateCompletedEventArgs e);

    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [Serializable, XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public enum ImportExportType
    {
        Permanent,
        Temporary,
        Repair,
        Return
    }

    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [Serializable, XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public enum Language
    {
        en,
        fr
    }

    [Serializable, GeneratedCode("System.Xml", "4.7.3190.0"), XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public enum PaymentType
    {
        Sender,
        Receiver,
        ThirdParty,
        CreditCard
    }

    [GeneratedCode("System.Xml", "4.7.3190.0")]
    [Serializable, XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public enum PickupType
    {
        DropOff,
        PreScheduled
    }

    [Serializable, XmlType(Namespace="http://purolator.com/pws/datatypes/v2"), GeneratedCode("System.Xml", "4.7.3190.0")]
    public enum WeightUnit
    {
        lb,
        kg
    }
}
