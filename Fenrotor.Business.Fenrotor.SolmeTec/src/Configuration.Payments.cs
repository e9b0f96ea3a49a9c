/*
 * Holds on/off switches for payment methods, login, key and ID strings plus test-mode flags for
 * payment gateways, and four interval pairs for returns, each as a field behind a property mapped
 * by LINQ to SQL and serialized in a fixed member order from 233 to 260. Every setter shares one
 * pattern: it compares the incoming value with the field, and only when they differ calls
 * SendPropertyChanging, stores the value, then calls SendPropertyChanged with the property's own
 * name. No setter checks ranges, lengths or links between properties, so whatever a caller assigns
 * is what is stored and saved. The numbering here ends at 260, and the mail templates in the other
 * part of this class continue it from 261.
 */
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// The settings of the newer payment methods and gateways and the default periods within which
	/// a sold item may be returned for credit, exchange, refund or repair (an interval and its
	/// IntervalType).
	/// </summary>
	public partial class Configuration
	{
		/// <summary>
		/// The bool fields map to Bit NOT NULL columns, so each is always true or false and a new
		/// instance starts with false until a row is loaded or a value is set.
		/// </summary>
		private bool _PaymentMethodsVenmoActive;
		private bool _PaymentMethodsClearActive;
		private bool _PaymentMethodsCardlinkRedirectActive;
		private bool _PaymentMethodsCustomHostedActive;
		private bool _PaymentMethodsFundActive;
		private bool _PaymentMethodsKlarnaPaymentsActive;
		private bool _PaymentMethodsIPayAfricaWebActive;
		private bool _PaymentMethodsFlutterwaveStandardActive;
		private bool _PaymentMethodsPayULatamWebCheckoutActive;
		private bool _PaymentMethodsCreditCardAuthenticateIdentity;
		/// <summary>
		/// The string fields map to nullable columns of up to 256 characters; null and an empty
		/// string are distinct values here and compare as different in the setters.
		/// </summary>
		private string _PaymentGatewaysAuthorizeNetAcceptLogin;
		private string _PaymentGatewaysAuthorizeNetAcceptPublicKey;
		private bool _PaymentGatewaysAuthorizeNetAcceptTestMode;
		private string _PaymentGatewaysSquareLocationID;
		private string _PaymentGatewaysSquareApplicationID;
		private bool _PaymentGatewaysSquareTestMode;
		private string _PaymentGatewaysStripePublishableKey;
		private bool _PaymentGatewaysIntuitQBPaymentsTestMode;
		private string _PaymentGatewaysPayPalCheckoutClientID;
		private bool _PaymentGatewaysPayPalCheckoutTestMode;
		/// <summary>
		/// Each return kind has two ints, an interval and its IntervalType; they are stored and
		/// notified separately, so updating both raises two pairs of change calls, and code that
		/// reads between the two sets can see a new interval with the old type.
		/// </summary>
		private int _SalesReturnCreditInterval;
		private int _SalesReturnCreditIntervalType;
		private int _SalesReturnExchangeInterval;
		private int _SalesReturnExchangeIntervalType;
		private int _SalesReturnRefundInterval;
		private int _SalesReturnRefundIntervalType;
		private int _SalesReturnRepairInterval;
		private int _SalesReturnRepairIntervalType;

		/// <summary>
		/// Storage makes LINQ to SQL write the field directly when a row loads, bypassing the
		/// setter, so no change calls occur on load; CanBeNull=false matches the NOT NULL column,
		/// so a null in the database cannot be loaded into this bool.
		/// </summary>
		[Column(Storage="_PaymentMethodsVenmoActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=233)]
		public bool PaymentMethodsVenmoActive {
			get {
				return this._PaymentMethodsVenmoActive;
			}

			set {
				// Assigning the value the field already holds returns without any calls, so
				// setting a flag to its current state does not mark the object changed.
				if ((this._PaymentMethodsVenmoActive != value)) {
					// Runs while the field still holds the old value; the changed call follows the
					// assignment, so handlers of each call see the value from before and after
					// respectively.
					this.SendPropertyChanging();
					this._PaymentMethodsVenmoActive = value;
					// The name passed must match the property exactly; a misspelled or stale name
					// would still compile but would report a change for a property that does not
					// exist.
					this.SendPropertyChanged("PaymentMethodsVenmoActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsClearActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=234)]
		public bool PaymentMethodsClearActive {
			get {
				return this._PaymentMethodsClearActive;
			}

			set {
				if ((this._PaymentMethodsClearActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsClearActive = value;
					this.SendPropertyChanged("PaymentMethodsClearActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsCardlinkRedirectActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=235)]
		public bool PaymentMethodsCardlinkRedirectActive {
			get {
				return this._PaymentMethodsCardlinkRedirectActive;
			}

			set {
				if ((this._PaymentMethodsCardlinkRedirectActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCardlinkRedirectActive = value;
					this.SendPropertyChanged("PaymentMethodsCardlinkRedirectActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsCustomHostedActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=236)]
		public bool PaymentMethodsCustomHostedActive {
			get {
				return this._PaymentMethodsCustomHostedActive;
			}

			set {
				if ((this._PaymentMethodsCustomHostedActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCustomHostedActive = value;
					this.SendPropertyChanged("PaymentMethodsCustomHostedActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsFundActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=237)]
		public bool PaymentMethodsFundActive {
			get {
				return this._PaymentMethodsFundActive;
			}

			set {
				if ((this._PaymentMethodsFundActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsFundActive = value;
					this.SendPropertyChanged("PaymentMethodsFundActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsKlarnaPaymentsActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=238)]
		public bool PaymentMethodsKlarnaPaymentsActive {
			get {
				return this._PaymentMethodsKlarnaPaymentsActive;
			}

			set {
				if ((this._PaymentMethodsKlarnaPaymentsActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsKlarnaPaymentsActive = value;
					this.SendPropertyChanged("PaymentMethodsKlarnaPaymentsActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsIPayAfricaWebActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=239)]
		public bool PaymentMethodsIPayAfricaWebActive {
			get {
				return this._PaymentMethodsIPayAfricaWebActive;
			}

			set {
				if ((this._PaymentMethodsIPayAfricaWebActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsIPayAfricaWebActive = value;
					this.SendPropertyChanged("PaymentMethodsIPayAfricaWebActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsFlutterwaveStandardActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=240)]
		public bool PaymentMethodsFlutterwaveStandardActive {
			get {
				return this._PaymentMethodsFlutterwaveStandardActive;
			}

			set {
				if ((this._PaymentMethodsFlutterwaveStandardActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsFlutterwaveStandardActive = value;
					this.SendPropertyChanged("PaymentMethodsFlutterwaveStandardActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsPayULatamWebCheckoutActive", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=241)]
		public bool PaymentMethodsPayULatamWebCheckoutActive {
			get {
				return this._PaymentMethodsPayULatamWebCheckoutActive;
			}

			set {
				if ((this._PaymentMethodsPayULatamWebCheckoutActive != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsPayULatamWebCheckoutActive = value;
					this.SendPropertyChanged("PaymentMethodsPayULatamWebCheckoutActive");
				}
			}
		}

		[Column(Storage="_PaymentMethodsCreditCardAuthenticateIdentity", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=242)]
		public bool PaymentMethodsCreditCardAuthenticateIdentity {
			get {
				return this._PaymentMethodsCreditCardAuthenticateIdentity;
			}

			set {
				if ((this._PaymentMethodsCreditCardAuthenticateIdentity != value)) {
					this.SendPropertyChanging();
					this._PaymentMethodsCreditCardAuthenticateIdentity = value;
					this.SendPropertyChanged("PaymentMethodsCreditCardAuthenticateIdentity");
				}
			}
		}

		/// <summary>
		/// No CanBeNull is given, so this column and property accept null; values longer than 256
		/// characters are not cut or rejected here and only meet the column limit when saved.
		/// </summary>
		[Column(Storage="_PaymentGatewaysAuthorizeNetAcceptLogin", DbType="NVarChar(256)")]
		[DataMember(Order=243)]
		public string PaymentGatewaysAuthorizeNetAcceptLogin {
			get {
				return this._PaymentGatewaysAuthorizeNetAcceptLogin;
			}

			set {
				// For strings, != compares characters ordinally, so a change of case alone counts
				// as a change and triggers both calls.
				if ((this._PaymentGatewaysAuthorizeNetAcceptLogin != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysAuthorizeNetAcceptLogin = value;
					this.SendPropertyChanged("PaymentGatewaysAuthorizeNetAcceptLogin");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysAuthorizeNetAcceptPublicKey", DbType="NVarChar(256)")]
		[DataMember(Order=244)]
		public string PaymentGatewaysAuthorizeNetAcceptPublicKey {
			get {
				return this._PaymentGatewaysAuthorizeNetAcceptPublicKey;
			}

			set {
				if ((this._PaymentGatewaysAuthorizeNetAcceptPublicKey != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysAuthorizeNetAcceptPublicKey = value;
					this.SendPropertyChanged("PaymentGatewaysAuthorizeNetAcceptPublicKey");
				}
			}
		}

		/// <summary>
		/// Each gateway keeps its own test-mode flag, set independently of its login, key or ID
		/// strings; nothing here stops a flag being on while those strings are null.
		/// </summary>
		[Column(Storage="_PaymentGatewaysAuthorizeNetAcceptTestMode", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=245)]
		public bool PaymentGatewaysAuthorizeNetAcceptTestMode {
			get {
				return this._PaymentGatewaysAuthorizeNetAcceptTestMode;
			}

			set {
				if ((this._PaymentGatewaysAuthorizeNetAcceptTestMode != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysAuthorizeNetAcceptTestMode = value;
					this.SendPropertyChanged("PaymentGatewaysAuthorizeNetAcceptTestMode");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysSquareLocationID", DbType="NVarChar(256)")]
		[DataMember(Order=246)]
		public string PaymentGatewaysSquareLocationID {
			get {
				return this._PaymentGatewaysSquareLocationID;
			}

			set {
				if ((this._PaymentGatewaysSquareLocationID != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysSquareLocationID = value;
					this.SendPropertyChanged("PaymentGatewaysSquareLocationID");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysSquareApplicationID", DbType="NVarChar(256)")]
		[DataMember(Order=247)]
		public string PaymentGatewaysSquareApplicationID {
			get {
				return this._PaymentGatewaysSquareApplicationID;
			}

			set {
				if ((this._PaymentGatewaysSquareApplicationID != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysSquareApplicationID = value;
					this.SendPropertyChanged("PaymentGatewaysSquareApplicationID");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysSquareTestMode", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=248)]
		public bool PaymentGatewaysSquareTestMode {
			get {
				return this._PaymentGatewaysSquareTestMode;
			}

			set {
				if ((this._PaymentGatewaysSquareTestMode != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysSquareTestMode = value;
					this.SendPropertyChanged("PaymentGatewaysSquareTestMode");
				}
			}
		}

		/// <summary>
		/// DataMember Order fixes where this member is written by the data contract serializer;
		/// changing an existing number would alter the serialized order for stored or exchanged
		/// data.
		/// </summary>
		[Column(Storage="_PaymentGatewaysStripePublishableKey", DbType="NVarChar(256)")]
		[DataMember(Order=249)]
		public string PaymentGatewaysStripePublishableKey {
			get {
				return this._PaymentGatewaysStripePublishableKey;
			}

			set {
				if ((this._PaymentGatewaysStripePublishableKey != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysStripePublishableKey = value;
					this.SendPropertyChanged("PaymentGatewaysStripePublishableKey");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysIntuitQBPaymentsTestMode", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=250)]
		public bool PaymentGatewaysIntuitQBPaymentsTestMode {
			get {
				return this._PaymentGatewaysIntuitQBPaymentsTestMode;
			}

			set {
				if ((this._PaymentGatewaysIntuitQBPaymentsTestMode != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysIntuitQBPaymentsTestMode = value;
					this.SendPropertyChanged("PaymentGatewaysIntuitQBPaymentsTestMode");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysPayPalCheckoutClientID", DbType="NVarChar(256)")]
		[DataMember(Order=251)]
		public string PaymentGatewaysPayPalCheckoutClientID {
			get {
				return this._PaymentGatewaysPayPalCheckoutClientID;
			}

			set {
				if ((this._PaymentGatewaysPayPalCheckoutClientID != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysPayPalCheckoutClientID = value;
					this.SendPropertyChanged("PaymentGatewaysPayPalCheckoutClientID");
				}
			}
		}

		[Column(Storage="_PaymentGatewaysPayPalCheckoutTestMode", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=252)]
		public bool PaymentGatewaysPayPalCheckoutTestMode {
			get {
				return this._PaymentGatewaysPayPalCheckoutTestMode;
			}

			set {
				if ((this._PaymentGatewaysPayPalCheckoutTestMode != value)) {
					this.SendPropertyChanging();
					this._PaymentGatewaysPayPalCheckoutTestMode = value;
					this.SendPropertyChanged("PaymentGatewaysPayPalCheckoutTestMode");
				}
			}
		}

		/// <summary>
		/// Any int is accepted, including zero and negative values, since neither this setter nor
		/// the column enforces a range.
		/// </summary>
		[Column(Storage="_SalesReturnCreditInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=253)]
		public int SalesReturnCreditInterval {
			get {
				return this._SalesReturnCreditInterval;
			}

			set {
				if ((this._SalesReturnCreditInterval != value)) {
					this.SendPropertyChanging();
					this._SalesReturnCreditInterval = value;
					this.SendPropertyChanged("SalesReturnCreditInterval");
				}
			}
		}

		/// <summary>
		/// IntervalType is a plain int with no enum or check here, so any value is stored as given
		/// and its meaning is left to the code that reads it.
		/// </summary>
		[Column(Storage="_SalesReturnCreditIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=254)]
		public int SalesReturnCreditIntervalType {
			get {
				return this._SalesReturnCreditIntervalType;
			}

			set {
				if ((this._SalesReturnCreditIntervalType != value)) {
					this.SendPropertyChanging();
					this._SalesReturnCreditIntervalType = value;
					this.SendPropertyChanged("SalesReturnCreditIntervalType");
				}
			}
		}

		[Column(Storage="_SalesReturnExchangeInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=255)]
		public int SalesReturnExchangeInterval {
			get {
				return this._SalesReturnExchangeInterval;
			}

			set {
				if ((this._SalesReturnExchangeInterval != value)) {
					this.SendPropertyChanging();
					this._SalesReturnExchangeInterval = value;
					this.SendPropertyChanged("SalesReturnExchangeInterval");
				}
			}
		}

		[Column(Storage="_SalesReturnExchangeIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=256)]
		public int SalesReturnExchangeIntervalType {
			get {
				return this._SalesReturnExchangeIntervalType;
			}

			set {
				if ((this._SalesReturnExchangeIntervalType != value)) {
					this.SendPropertyChanging();
					this._SalesReturnExchangeIntervalType = value;
					this.SendPropertyChanged("SalesReturnExchangeIntervalType");
				}
			}
		}

		[Column(Storage="_SalesReturnRefundInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=257)]
		public int SalesReturnRefundInterval {
			get {
				return this._SalesReturnRefundInterval;
			}

			set {
				if ((this._SalesReturnRefundInterval != value)) {
					this.SendPropertyChanging();
					this._SalesReturnRefundInterval = value;
					this.SendPropertyChanged("SalesReturnRefundInterval");
				}
			}
		}

		/// <summary>
		/// Like the other IntervalType properties, this one can be changed without touching its
		/// interval; both are saved as they stand when the row is written.
		/// </summary>
		[Column(Storage="_SalesReturnRefundIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=258)]
		public int SalesReturnRefundIntervalType {
			get {
				return this._SalesReturnRefundIntervalType;
			}

			set {
				if ((this._SalesReturnRefundIntervalType != value)) {
					this.SendPropertyChanging();
					this._SalesReturnRefundIntervalType = value;
					this.SendPropertyChanged("SalesReturnRefundIntervalType");
				}
			}
		}

		[Column(Storage="_SalesReturnRepairInterval", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=259)]
		public int SalesReturnRepairInterval {
			get {
				return this._SalesReturnRepairInterval;
			}

			set {
				if ((this._SalesReturnRepairInterval != value)) {
					this.SendPropertyChanging();
					this._SalesReturnRepairInterval = value;
					this.SendPropertyChanged("SalesReturnRepairInterval");
				}
			}
		}

		/// <summary>
		/// Order 260 is the last number in this part; the template properties in the other part
		/// start at 261, so the two parts together form one unbroken sequence.
		/// </summary>
		[Column(Storage="_SalesReturnRepairIntervalType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=260)]
		public int SalesReturnRepairIntervalType {
			get {
				return this._SalesReturnRepairIntervalType;
			}

			set {
				if ((this._SalesReturnRepairIntervalType != value)) {
					this.SendPropertyChanging();
					this._SalesReturnRepairIntervalType = value;
					this.SendPropertyChanged("SalesReturnRepairIntervalType");
				}
			}
		}
	}
}
