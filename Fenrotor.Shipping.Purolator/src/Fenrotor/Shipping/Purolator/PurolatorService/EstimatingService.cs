namespace Fenrotor.Shipping.Purolator.PurolatorService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    // The rest of the web-service reference to the estimating service (client, header, request and
    // response containers): the members PurolatorProcessor uses.

    [GeneratedCode("System.Web.Services", "4.7.3190.0")]
    [WebServiceBinding(Name="EstimatingServiceEndpoint", Namespace="http://purolator.com/pws/service/v2")]
    public class EstimatingService : SoapHttpClientProtocol
    {
        public EstimatingService()
        {
            this.Url = "https://webservices.purolator.com/EWS/V1/Estimating/EstimatingService.asmx";
        }

        public RequestContext RequestContextValue { get; set; }

        public event GetFullEstimateCompletedEventHandler GetFullEstimateCompleted;

        public event GetQuickEstimateCompletedEventHandler GetQuickEstimateCompleted;

        [SoapHeader("RequestContextValue")]
        [SoapDocumentMethod("http://purolator.com/pws/service/v2/GetFullEstimate", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElement("GetFullEstimateResponse", Namespace="http://purolator.com/pws/datatypes/v2")]
        public GetFullEstimateResponseContainer GetFullEstimate([XmlElement(Namespace="http://purolator.com/pws/datatypes/v2")] GetFullEstimateRequestContainer GetFullEstimateRequest)
        {
            object[] results = this.Invoke("GetFullEstimate", new object[] { GetFullEstimateRequest });
            return (GetFullEstimateResponseContainer)results[0];
        }
    }

    [GeneratedCode("System.Web.Services", "4.7.3190.0")]
    public class GetFullEstimateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetFullEstimateCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    [GeneratedCode("System.Web.Services", "4.7.3190.0")]
    public class GetQuickEstimateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal GetQuickEstimateCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    [XmlRoot(Namespace="http://purolator.com/pws/datatypes/v2", IsNullable=false)]
    public class RequestContext : SoapHeader
    {
        public string Version { get; set; }
        public Language Language { get; set; }
        public string GroupID { get; set; }
        public string RequestReference { get; set; }
        public string UserToken { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class GetFullEstimateRequestContainer
    {
        public Shipment Shipment { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class GetFullEstimateResponseContainer
    {
        public ResponseInformation ResponseInformation { get; set; }
        [XmlArrayItem(IsNullable=false)]
        public ShipmentEstimate[] ShipmentEstimates { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class ResponseInformation
    {
        [XmlArrayItem(IsNullable=false)]
        public Error[] Errors { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Error
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string AdditionalInformation { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class ShipmentEstimate
    {
        public string ServiceID { get; set; }
        public string ShipmentDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public int EstimatedTransitDays { get; set; }
        [XmlIgnore]
        public bool EstimatedTransitDaysSpecified { get; set; }
        public decimal BasePrice { get; set; }
        [XmlArrayItem(IsNullable=false)]
        public Surcharge[] Surcharges { get; set; }
        [XmlArrayItem(IsNullable=false)]
        public Tax[] Taxes { get; set; }
        [XmlArrayItem(IsNullable=false)]
        public OptionPrice[] OptionPrices { get; set; }
        public decimal TotalPrice { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Surcharge
    {
        public decimal Amount { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Tax
    {
        public decimal Amount { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class OptionPrice
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Shipment
    {
        public SenderInformation SenderInformation { get; set; }
        public ReceiverInformation ReceiverInformation { get; set; }
        public PackageInformation PackageInformation { get; set; }
        public InternationalInformation InternationalInformation { get; set; }
        public PaymentInformation PaymentInformation { get; set; }
        public PickupInformation PickupInformation { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class SenderInformation
    {
        public Address Address { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class ReceiverInformation
    {
        public Address Address { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Address
    {
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class PackageInformation
    {
        public string ServiceID { get; set; }
        public TotalWeight TotalWeight { get; set; }
        public int TotalPieces { get; set; }
        [XmlArrayItem(IsNullable=false)]
        public Piece[] PiecesInformation { get; set; }
        public bool DangerousGoodsDeclarationDocumentIndicator { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class TotalWeight
    {
        public int Value { get; set; }
        public WeightUnit WeightUnit { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Piece
    {
        public Weight Weight { get; set; }
        public Dimension Length { get; set; }
        public Dimension Width { get; set; }
        public Dimension Height { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Weight
    {
        public decimal Value { get; set; }
        public WeightUnit WeightUnit { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class Dimension
    {
        public decimal Value { get; set; }
        public DimensionUnit DimensionUnit { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class InternationalInformation
    {
        [XmlArrayItem(IsNullable=false)]
        public ContentDetail[] ContentDetails { get; set; }
        public bool CustomsInvoiceDocumentIndicator { get; set; }
        [XmlIgnore]
        public bool CustomsInvoiceDocumentIndicatorSpecified { get; set; }
        public ImportExportType ImportExportType { get; set; }
        [XmlIgnore]
        public bool ImportExportTypeSpecified { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class ContentDetail
    {
        public bool FCCDocumentIndicator { get; set; }
        [XmlIgnore]
        public bool FCCDocumentIndicatorSpecified { get; set; }
        public bool SenderIsProducerIndicator { get; set; }
        [XmlIgnore]
        public bool SenderIsProducerIndicatorSpecified { get; set; }
        public bool TextileIndicator { get; set; }
        [XmlIgnore]
        public bool TextileIndicatorSpecified { get; set; }
        public bool NAFTADocumentIndicator { get; set; }
        [XmlIgnore]
        public bool NAFTADocumentIndicatorSpecified { get; set; }
        public bool FDADocumentIndicator { get; set; }
        [XmlIgnore]
        public bool FDADocumentIndicatorSpecified { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class PaymentInformation
    {
        public PaymentType PaymentType { get; set; }
        public string RegisteredAccountNumber { get; set; }
        public string BillingAccountNumber { get; set; }
    }

    [GeneratedCode("System.Xml", "4.7.3190.0"), Serializable]
    [XmlType(Namespace="http://purolator.com/pws/datatypes/v2")]
    public class PickupInformation
    {
        public PickupType PickupType { get; set; }
    }
}
