namespace Fenrotor.Gateway.PayPal {
    /// <summary>
    /// Application settings read by the processor: the gateway endpoints and the names and values of
    /// the request and reply fields. Each can be overridden in the host's configuration.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CA")]
        public string BillingCountryCodeCa {
            get {
                return ((string)(this["BillingCountryCodeCa"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("US")]
        public string BillingCountryCodeUs {
            get {
                return ((string)(this["BillingCountryCodeUs"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&VERSION=56.0")]
        public string DefaultInputVarsPrefix {
            get {
                return ((string)(this["DefaultInputVarsPrefix"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("=")]
        public string DefaultInputVarsSeparator {
            get {
                return ((string)(this["DefaultInputVarsSeparator"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultInputVarsSuffix {
            get {
                return ((string)(this["DefaultInputVarsSuffix"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visa")]
        public string DirectPaymentNvpCreditCardTypeVisa {
            get {
                return ((string)(this["DirectPaymentNvpCreditCardTypeVisa"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api-3t.paypal.com/nvp")]
        public string DirectPaymentNvpEndPointLive {
            get {
                return ((string)(this["DirectPaymentNvpEndPointLive"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api-3t.sandbox.paypal.com/nvp")]
        public string DirectPaymentNvpEndPointTest {
            get {
                return ((string)(this["DirectPaymentNvpEndPointTest"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&AMT=")]
        public string DirectPaymentNvpInputVariableAmount {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableAmount"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&AMT=")]
        public string DirectPaymentNvpInputVariableAmountWithoutFloatingPoint {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableAmountWithoutFloatingPoint"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&AUTHORIZATIONID")]
        public string DirectPaymentNvpInputVariableAuthorizationId {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableAuthorizationId"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&CITY")]
        public string DirectPaymentNvpInputVariableBillingCity {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingCity"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&COUNTRYCODE")]
        public string DirectPaymentNvpInputVariableBillingCountry {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingCountry"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&FIRSTNAME")]
        public string DirectPaymentNvpInputVariableBillingFirstName {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingFirstName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&LASTNAME")]
        public string DirectPaymentNvpInputVariableBillingLastName {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingLastName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&ZIP")]
        public string DirectPaymentNvpInputVariableBillingPostalCode {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingPostalCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&STATE")]
        public string DirectPaymentNvpInputVariableBillingState {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingState"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&STREET")]
        public string DirectPaymentNvpInputVariableBillingStreet {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingStreet"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&STATE")]
        public string DirectPaymentNvpInputVariableBillingSubdivisionCode {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingSubdivisionCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&STREET2")]
        public string DirectPaymentNvpInputVariableBillingUnit {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableBillingUnit"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&CVV2")]
        public string DirectPaymentNvpInputVariableCreditCardCvv {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardCvv"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&EXPDATE")]
        public string DirectPaymentNvpInputVariableCreditCardExpiry {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardExpiry"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&ACCT")]
        public string DirectPaymentNvpInputVariableCreditCardNumber {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardNumber"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&CREDITCARDTYPE")]
        public string DirectPaymentNvpInputVariableCreditCardType {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardType"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Amex")]
        public string DirectPaymentNvpInputVariableCreditCardTypeAmex {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardTypeAmex"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Maestro")]
        public string DirectPaymentNvpInputVariableCreditCardTypeMaestro {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardTypeMaestro"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MasterCard")]
        public string DirectPaymentNvpInputVariableCreditCardTypeMastercard {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardTypeMastercard"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Visa")]
        public string DirectPaymentNvpInputVariableCreditCardTypeVisa {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCreditCardTypeVisa"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&CURRENCYCODE")]
        public string DirectPaymentNvpInputVariableCurrencyCode {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCurrencyCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&IPADDRESS")]
        public string DirectPaymentNvpInputVariableCustomerIpAddress {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableCustomerIpAddress"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&DESC")]
        public string DirectPaymentNvpInputVariableDescription {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableDescription"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("METHOD=DoCapture")]
        public string DirectPaymentNvpInputVariableMethodDoCapture {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableMethodDoCapture"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("METHOD=DoDirectPayment")]
        public string DirectPaymentNvpInputVariableMethodDoPayment {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableMethodDoPayment"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("METHOD=DoVoid")]
        public string DirectPaymentNvpInputVariableMethodDoVoid {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableMethodDoVoid"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("METHOD=RefundTransaction")]
        public string DirectPaymentNvpInputVariableMethodRefundTransaction {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableMethodRefundTransaction"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&INVNUM")]
        public string DirectPaymentNvpInputVariableOrderId {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableOrderId"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&PWD")]
        public string DirectPaymentNvpInputVariablePassword {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePassword"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&EMAIL")]
        public string DirectPaymentNvpInputVariablePayerEmail {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePayerEmail"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&PHONENUM")]
        public string DirectPaymentNvpInputVariablePayerPhone {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePayerPhone"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&PAYMENTACTION")]
        public string DirectPaymentNvpInputVariablePaymentAction {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePaymentAction"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Authorization")]
        public string DirectPaymentNvpInputVariablePaymentActionAuthorization {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePaymentActionAuthorization"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sale")]
        public string DirectPaymentNvpInputVariablePaymentActionSale {
            get {
                return ((string)(this["DirectPaymentNvpInputVariablePaymentActionSale"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&TRANSACTIONID")]
        public string DirectPaymentNvpInputVariableRefundTransactionIdentifier {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableRefundTransactionIdentifier"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&REFUNDTYPE=Partial")]
        public string DirectPaymentNvpInputVariableRefundTypeValue {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableRefundTypeValue"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOPHONENUM")]
        public string DirectPaymentNvpInputVariableShippingPhone {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingPhone"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOCITY")]
        public string DirectPaymentNvpInputVariableShippingToCity {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToCity"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOCOUNTRY")]
        public string DirectPaymentNvpInputVariableShippingToCountryCode {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToCountryCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTONAME")]
        public string DirectPaymentNvpInputVariableShippingToName {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOZIP")]
        public string DirectPaymentNvpInputVariableShippingToPostalCode {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToPostalCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOSTATE")]
        public string DirectPaymentNvpInputVariableShippingToStateProvince {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToStateProvince"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOSTATE")]
        public string DirectPaymentNvpInputVariableShippingToStateProvinceInternational {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToStateProvinceInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOSTREET")]
        public string DirectPaymentNvpInputVariableShippingToStreet {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToStreet"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SHIPTOSTREET2")]
        public string DirectPaymentNvpInputVariableShippingToStreet2 {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableShippingToStreet2"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&SIGNATURE")]
        public string DirectPaymentNvpInputVariableSignature {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableSignature"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("&USER")]
        public string DirectPaymentNvpInputVariableUser {
            get {
                return ((string)(this["DirectPaymentNvpInputVariableUser"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DirectPaymentResponse")]
        public string DirectPaymentNvpOutputRootName {
            get {
                return ((string)(this["DirectPaymentNvpOutputRootName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ACK")]
        public string DirectPaymentNvpOutputVariableAck {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAck"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Success")]
        public string DirectPaymentNvpOutputVariableAckSuccess {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAckSuccess"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SuccessWithWarning")]
        public string DirectPaymentNvpOutputVariableAckSuccessWarning {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAckSuccessWarning"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C")]
        public string DirectPaymentNvpOutputVariableAvsAddressNotVerifiedInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsAddressNotVerifiedInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("E")]
        public string DirectPaymentNvpOutputVariableAvsCouldNotBeMadeSystemError {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsCouldNotBeMadeSystemError"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("G")]
        public string DirectPaymentNvpOutputVariableAvsGlobalUnavailableInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsGlobalUnavailableInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("N")]
        public string DirectPaymentNvpOutputVariableAvsNeitherStreetMatchNorPostCodeMatch {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsNeitherStreetMatchNorPostCodeMatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("S")]
        public string DirectPaymentNvpOutputVariableAvsNotSupported {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsNotSupported"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Z")]
        public string DirectPaymentNvpOutputVariableAvsPostCodeZipMatch {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsPostCodeZipMatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("R")]
        public string DirectPaymentNvpOutputVariableAvsRetryInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsRetryInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("I")]
        public string DirectPaymentNvpOutputVariableAvsServiceNotSupportedInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsServiceNotSupportedInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("A")]
        public string DirectPaymentNvpOutputVariableAvsStreetNumMatch {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsStreetNumMatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Y")]
        public string DirectPaymentNvpOutputVariableAvsStreetNumPostCodeZipMatch {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsStreetNumPostCodeZipMatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("D")]
        public string DirectPaymentNvpOutputVariableAvsSuccessfulInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsSuccessfulInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("F")]
        public string DirectPaymentNvpOutputVariableAvsSuccessfulInternationalInternational {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvsSuccessfulInternationalInternational"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AVSCODE")]
        public string DirectPaymentNvpOutputVariableAvs_Key {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableAvs_Key"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("U")]
        public string DirectPaymentNvpOutputVariableCvvInvalit {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableCvvInvalit"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M")]
        public string DirectPaymentNvpOutputVariableCvvMatch {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableCvvMatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("P")]
        public string DirectPaymentNvpOutputVariableCvvMatchInvalid {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableCvvMatchInvalid"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("S")]
        public string DirectPaymentNvpOutputVariableCvvNotSupported {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableCvvNotSupported"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CVV2MATCH")]
        public string DirectPaymentNvpOutputVariableCvv_Key {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableCvv_Key"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("L_ERRORCODE0")]
        public string DirectPaymentNvpOutputVariableErrorCode {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableErrorCode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("L_LONGMESSAGE0")]
        public string DirectPaymentNvpOutputVariableMessage {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableMessage"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("INVNUM")]
        public string DirectPaymentNvpOutputVariableOrderID {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableOrderID"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("REFUNDTRANSACTIONID")]
        public string DirectPaymentNvpOutputVariableRefundTransactionID {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableRefundTransactionID"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TRANSACTIONID")]
        public string DirectPaymentNvpOutputVariableTransactionID {
            get {
                return ((string)(this["DirectPaymentNvpOutputVariableTransactionID"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CA")]
        public string ShippingCountryCodeCa {
            get {
                return ((string)(this["ShippingCountryCodeCa"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("US")]
        public string ShippingCountryCodeUs {
            get {
                return ((string)(this["ShippingCountryCodeUs"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HUF")]
        public string ZeroDecimalCurrencyCode1 {
            get {
                return ((string)(this["ZeroDecimalCurrencyCode1"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("JPY")]
        public string ZeroDecimalCurrencyCode2 {
            get {
                return ((string)(this["ZeroDecimalCurrencyCode2"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TWD")]
        public string ZeroDecimalCurrencyCode3 {
            get {
                return ((string)(this["ZeroDecimalCurrencyCode3"]));
            }
        }
    }
}
