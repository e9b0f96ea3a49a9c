using System;

namespace Fenrotor.Risk.Fraud
{
  #region Types

  #region Flags

  /// <summary>
  /// Flag values are powers of two so they can be combined. GetFraudScore | TrackPage gives 9.
  /// </summary>
  [Flags]
  public enum SupportedMethodFlag
  {
    GetFraudScore = 1,
    LabelFraud = 2,
    RegisterOrderCompletedEvent = 4,
    TrackPage = 8
  }

  /// <summary>
  /// Reasons combine bitwise. Chargeback | Duplicate gives 33. None (0) must remain zero.
  /// </summary>
  [Flags]
  public enum FraudReasonType
  {
    None = 0,
    Chargeback = 1,
    Spam = 2,
    Funneling = 4,
    Fake = 8,
    Referral = 16,
    Duplicate = 32,
    Abuse = 64,
    // Reasons used by the SiftScience processor (where the fraud was seen)
    Payment = 128,
    OrderForm = 256,
    Login = 512,
    Customer = 1024,
    OrderHistory = 2048,
    Console = 4096,
    // Reasons used by the SiftScience provider (what the fraud rests on)
    GeoBlocking = 8192,
    PaymentGateways = 16384,
    IPs = 32768,
    Email = 65536,
    PaymentBinNumber = 131072,
    CreditCard = 262144
  }
  #endregion

  #region Enumerable

  /// <summary>
  /// Values are fixed numbers. Changing or reusing one would alter the meaning of stored or
  /// exchanged values.
  /// </summary>
  public enum PaymentGatewayType
  {
    AuthorizeNet = 1,
    BluePay = 2,
    BrainTree = 3,
    Chase = 4,
    Elavon = 5,
    eProcessingNetwork = 6,
    eWay = 7,
    FirstData = 8,
    InternetSecure = 9,
    Intuit = 10,
    Manual = 11,
    MasterCard = 12,
    MerchanteSolutions = 13,
    Mollie = 14,
    Moneris = 15,
    Other = 16,
    PayFast = 17,
    PayPal = 18,
    Paystation = 19,
    PayTrace = 20,
    PayU = 21,
    Princeton = 22,
    PSiGate = 23,
    SagePay = 24,
    SuomenVerkkomaksut = 25,
    Towah = 26,
    USAePay = 27,
    WorldPay = 28,
    VirtualCardServicesPay = 29,
    NMI = 30,
    PeachPayments = 31,
    Dotpay = 32,
    CashFlows = 33,
    CyberSource = 34,
    Stripe = 35,
    Zooz = 36,
    PaymentExpress = 37,
    Corduro = 38,
    Sage = 39,
    TotalApps = 40,
    FTNI = 41,
    Barclaycard = 42,
    Cardstream = 43,
    Square = 44,
    CustomHosted = 45,
    Clear = 46,
    PineapplePayments = 47,
    Cardlink = 48,
    Flutterwave = 49,
    IPayAfricaWeb = 50,
    AmericanExpress = 51,
    Discover = 52,
    Visa = 53,

    // The name used by processors written against another version of this enumeration.
    Braintree = BrainTree
  }

  /// <summary>
  /// Approved is the only code below 100. Approved properties test against 100, so any new success
  /// code must stay below it.
  /// </summary>
  public enum ResponseCodeType
  {
    Approved = 1,
    Declined = 100,
    GatewayError = 200,
    NetworkError = 300,

    // Names used by processors written against other versions of this enumeration.
    Success = Approved,
    Failed = Declined,
    Error = GatewayError,
    ApplicationError = GatewayError
  }

  /// <summary>
  /// None is 12, not 0, so a default(PaymentMethodType) is 0 and matches no named member.
  /// </summary>
  public enum PaymentMethodType
  {
    Cash = 1,
    Check = 2,
    CreditCard = 3,
    CryptoCurrency = 4,
    MoneyOrder = 5,
    WireTransfer = 6,
    StoreCredit = 7,
    Voucher = 8,
    Points = 9,
    Financing = 10,
    Wallet = 11,
    None = 12,
    ACH = 13,
    AmericanExpress = 14,
    Visa = 15,
    MasterCard = 16,
    Discover = 17,
    PayPal = 18,
    ApplePay = 19,
    GooglePayment = 20,
    ByPhone = 21,

    // Names used by processors written against other versions of this enumeration.
    PayPalExpress = PayPal,
    GoogleWallet = GooglePayment,
    BitCoin = CryptoCurrency
  }
  #endregion
  #endregion
}
