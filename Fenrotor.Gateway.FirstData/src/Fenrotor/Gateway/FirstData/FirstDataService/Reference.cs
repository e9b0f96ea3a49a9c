namespace Fenrotor.Gateway.FirstData.FirstDataService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    [GeneratedCode("System.Xml", "4.6.1064.2"), Serializable, XmlType(Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1", IncludeInSchema=false)]
    public enum ItemsChoiceType
    {
        CardCodeIndicator,
        CardCodeValue,
        CardNumber,
        ExpMonth,
        ExpYear,
        TrackData
    }

    [GeneratedCode("System.Xml", "4.6.1064.2"), Serializable, XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1")]
    public enum CreditCardDataCardCodeIndicator
    {
        [XmlEnum("")]
        Item,
        NOT_PROVIDED,
        PROVIDED,
        ILLEGIBLE,
        NO_IMPRINT,
        NOT_PRESENT
    }

    [XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), GeneratedCode("System.Xml", "4.6.1064.2"), Serializable]
    public enum TransactionDetailsTransactionOrigin
    {
        ECI,
        MOTO,
        RETAIL
    }

    [GeneratedCode("System.Xml", "4.6.1064.2"), Serializable, XmlType(Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/a1", AnonymousType=true)]
    public enum RecurringPaymentInformationInstallmentPeriod
    {
        day,
        week,
        month,
        year
    }

    [XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), GeneratedCode("System.Xml", "4.6.1064.2"), Serializable]
    public enum CreditCardTxTypeResult
    {
        Duplicate,
        Decline,
        Good,
        Live
    }

    [GeneratedCode("System.Xml", "4.6.1064.2"), XmlType(Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), Serializable]
    public enum AccountType
    {
        pc,
        ps,
        bc,
        bs,
        PC,
        PS,
        BC,
        BS
    }

    [Serializable, XmlType(Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/a1", AnonymousType=true), GeneratedCode("System.Xml", "4.6.1064.2")]
    public enum RecurringPaymentFunction
    {
        cancel,
        install,
        modify
    }

    [XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), Serializable, GeneratedCode("System.Xml", "4.6.1064.2")]
    public enum TerminalType
    {
        Standalone,
        Unspecified,
        POS,
        Unattended
    }

    [GeneratedCode("System.Xml", "4.6.1064.2"), Serializable, XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1")]
    public enum CreditCard3DSecurePayerSecurityLevel
    {
        [XmlEnum("01")]
        Item01,
        [XmlEnum("02")]
        Item02,
        [XmlEnum("05")]
        Item05,
        [XmlEnum("06")]
        Item06,
        [XmlEnum("07")]
        Item07
    }

    [XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), GeneratedCode("System.Xml", "4.6.1064.2"), Serializable]
    public enum TaxExempt
    {
        Yes,
        No
    }

    [Serializable, GeneratedCode("System.Xml", "4.6.1064.2"), XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1")]
    public enum Recurring
    {
        Yes,
        No
    }

    [XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), Serializable, GeneratedCode("System.Xml", "4.6.1064.2")]
    public enum CreditCardTxTypeType
    {
        credit,
        forceTicket,
        postAuth,
        preAuth,
        @return,
        sale,
        @void
    }

    [GeneratedCode("System.Xml", "4.6.1064.2"), XmlType(AnonymousType=true, Namespace="http://secure.linkpt.net/fdggwsapi/schemas_us/v1"), Serializable]
    public enum TeleCheckTxTypeType
    {
        @return,
        sale,
        @void
    }

    [GeneratedCode("System.Web.Services", "4.6.1038.0")]
    public delegate void FDGGWSApiActionCompletedEventHandler(object sender, FDGGWSApiActionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.6.1038.0")]
    public delegate void FDGGWSApiOrderCompletedEventHandler(object sender, FDGGWSApiOrderCompletedEventArgs e);
}
