/*
 * Maps one row of the payments table to a change-tracked object used by LINQ to SQL and by
 * serialization. Each column property writes only when the new value differs, raising
 * PropertyChanging before the write and PropertyChanged after it. Two setters do more:
 * PaymentMethod also derives PaymentType, and SalesOrderID refuses changes once the order link is
 * set. The SalesOrder association keeps the order's SalesPayments collection, the link and the
 * SalesOrderID key in step. Construction and deserialization both pass through Initialize, and the
 * DataMember orders fix the sequence in which a DataContract serializer writes and reads the
 * members.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Methods = Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethodType;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// A payment on an order, with what its gateway answered.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_SalesPayment")]
	[DataContract]
	[Serializable]
	public partial class SalesPayment : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance is reused for every PropertyChanging event. Its property name is empty, so
		/// a listener learns only that something on this payment is about to change, not what.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		/// <summary>
		/// These are the backing fields named by each Column's Storage. When rows are loaded, LINQ
		/// to SQL writes these fields directly, so the setters below, with their notifications and
		/// side effects, do not run for loaded values.
		/// </summary>
		private int _SalesPaymentID;
		private Guid _SalesPaymentGUID;
		private int _SalesOrderID;
		private int? _SalesPointID;
		private int _Origin;
		private int _PaymentType;
		private int _TransactionType;
		private decimal _Amount;
		private decimal _AmountReceived;
		private DateTime _PaymentDate;
		private int _PaymentStatus;
		private bool _IsApproval;
		private bool _IsAccepted;
		private bool _Voided;
		private bool _Primary;
		private bool _Active;
		private bool _AuthorizeTransaction;
		private string _PaymentGatewayDetailedResponse;
		private string _PaymentGatewayPaymentRedirectUrl;
		private string _PaymentGatewayPaymentTarget;
		private string _PaymentGatewayPaymentFormPostUrl;
		private string _PaymentGatewayPaymentFormPostTarget;
		private string _PaymentGatewayPaymentFormPostToken;
		private string _UserHostAddress;
		private int? _ClientTimeZoneOffset;
		private int? _ClientScreenHeight;
		private int? _ClientScreenWidth;
		private int? _ClientScreenColorDepth;
		private string _ClientLanguage;
		private string _ClientDevice;
		private int _PaymentMethod;
		private string _PaymentGateway;
		private string _InstitutionName;
		private string _InstitutionNumber;
		private int _AccountType;
		private string _AccountNumber;
		private string _PaymentHint;
		private string _CreditCardNumber;
		private string _CreditCardHint;
		private string _CreditCardExpiryMonth;
		private string _CreditCardExpiryYear;
		private string _CreditCardCvv;
		private string _VoucherCode;
		private string _VoucherHint;
		private string _ProfileNumber;
		private string _PaymentNumber;
		private string _PaymentNonce;
		private string _AuthenticationToken;
		private string _PaymentGatewayProfileNumber;
		private string _PaymentGatewayPaymentNumber;
		private string _PaymentGatewayPaymentHint;
		private int? _PaymentGatewayResponseCode;
		private string _PaymentGatewayResponseMessage;
		private string _PaymentGatewayPaymentFormPost;
		private string _FirstName;
		private string _LastName;
		private string _Company;
		private string _Street;
		private string _Unit;
		private string _District;
		private string _City;
		private string _SubdivisionCode;
		private string _PostalCode;
		private string _CountryCode;
		private string _Email;
		private string _Phone;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		/// <summary>
		/// Filled by the database on every insert and update. LINQ to SQL compares it to detect
		/// that another writer changed the row in between.
		/// </summary>
		private byte[] _RowVersion;
		/// <summary>
		/// NonSerialized keeps the linked order out of binary serialization, and SalesOrder carries
		/// no DataMember, so neither serializer takes the order along with the payment. A
		/// deserialized payment starts with an empty link.
		/// </summary>
		[NonSerialized]
		private EntityRef<SalesOrder> _SalesOrder;

		/// <summary>
		/// Both events are kept out of serialization too, so handlers attached to one copy are
		/// never carried to another.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called by every setter before it writes the field, always with the shared empty-named
		/// arguments. Nothing is raised when no handler is attached. Being virtual, a subclass can
		/// change how the warning is sent.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Called after the write, with the property's own name in a new arguments object each
		/// time.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Construction and deserialization both go through Initialize, so the partial OnCreated
		/// hook runs in either case.
		/// </summary>
		public SalesPayment()
		{
			Initialize();
		}

		/// <summary>
		/// Resets the order link to an empty EntityRef before OnCreated runs, so the hook always
		/// sees a payment with no order loaded or assigned.
		/// </summary>
		private void Initialize()
		{
			_SalesOrder = default(EntityRef<SalesOrder>);
			OnCreated();
		}

		/// <summary>
		/// Declared without a body; if no other part of the class implements it, calling it does
		/// nothing.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// The key is generated by the database. A new payment carries 0 until insert, a value set
		/// here by hand is not sent with the insert, and AutoSync then copies the generated number
		/// into the field. UpdateCheck.Never leaves it out of the concurrency check.
		/// </summary>
		[Column(Storage = "_SalesPaymentID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int SalesPaymentID
		{
			get
			{
				return _SalesPaymentID;
			}
			set
			{
				if (_SalesPaymentID != value)
				{
					SendPropertyChanging();
					_SalesPaymentID = value;
					SendPropertyChanged("SalesPaymentID");
				}
			}
		}

		[Column(Storage = "_SalesPaymentGUID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public Guid SalesPaymentGUID
		{
			get
			{
				return _SalesPaymentGUID;
			}
			set
			{
				if (_SalesPaymentGUID != value)
				{
					SendPropertyChanging();
					_SalesPaymentGUID = value;
					SendPropertyChanged("SalesPaymentGUID");
				}
			}
		}

		[Column(Storage = "_SalesOrderID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int SalesOrderID
		{
			get
			{
				return _SalesOrderID;
			}
			set
			{
				// Only the bare key can be set here, and only while no order object is loaded or
				// assigned. After that the key follows the SalesOrder property, which writes
				// _SalesOrderID itself and so never reaches this check. Assigning the current
				// value never throws, because the test sits inside the inequality check.
				if (_SalesOrderID != value)
				{
					// While SalesOrder is loaded or assigned, the key is set through it.
					if (_SalesOrder.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesOrderID = value;
					SendPropertyChanged("SalesOrderID");
				}
			}
		}

		[Column(Storage = "_SalesPointID", DbType = "Int")]
		[DataMember(Order = 4)]
		public int? SalesPointID
		{
			get
			{
				return _SalesPointID;
			}
			set
			{
				// Nullable values are compared with object.Equals. Null against null is no change,
				// while null against 0 is a change and raises both events.
				if (!object.Equals(_SalesPointID, value))
				{
					SendPropertyChanging();
					_SalesPointID = value;
					SendPropertyChanged("SalesPointID");
				}
			}
		}

		/// <summary>
		/// Origin, PaymentType and TransactionType are plain numbers that nothing here checks
		/// against an enumeration. Of the three, only PaymentType is also set indirectly, by the
		/// PaymentMethod setter.
		/// </summary>
		[Column(Storage = "_Origin", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public int Origin
		{
			get
			{
				return _Origin;
			}
			set
			{
				if (_Origin != value)
				{
					SendPropertyChanging();
					_Origin = value;
					SendPropertyChanged("Origin");
				}
			}
		}

		[Column(Storage = "_PaymentType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
		public int PaymentType
		{
			get
			{
				return _PaymentType;
			}
			set
			{
				if (_PaymentType != value)
				{
					SendPropertyChanging();
					_PaymentType = value;
					SendPropertyChanged("PaymentType");
				}
			}
		}

		[Column(Storage = "_TransactionType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public int TransactionType
		{
			get
			{
				return _TransactionType;
			}
			set
			{
				if (_TransactionType != value)
				{
					SendPropertyChanging();
					_TransactionType = value;
					SendPropertyChanged("TransactionType");
				}
			}
		}

		/// <summary>
		/// The column keeps four decimal places. This setter applies no rounding or range check,
		/// and nothing here keeps Amount and AmountReceived in step; each changes only when
		/// assigned.
		/// </summary>
		[Column(Storage = "_Amount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 8)]
		public decimal Amount
		{
			get
			{
				return _Amount;
			}
			set
			{
				if (_Amount != value)
				{
					SendPropertyChanging();
					_Amount = value;
					SendPropertyChanged("Amount");
				}
			}
		}

		[Column(Storage = "_AmountReceived", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
		public decimal AmountReceived
		{
			get
			{
				return _AmountReceived;
			}
			set
			{
				if (_AmountReceived != value)
				{
					SendPropertyChanging();
					_AmountReceived = value;
					SendPropertyChanged("AmountReceived");
				}
			}
		}

		/// <summary>
		/// Stored exactly as given, with no time zone conversion, and independent of CreateDate and
		/// UpdateDate.
		/// </summary>
		[Column(Storage = "_PaymentDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 10)]
		public DateTime PaymentDate
		{
			get
			{
				return _PaymentDate;
			}
			set
			{
				if (_PaymentDate != value)
				{
					SendPropertyChanging();
					_PaymentDate = value;
					SendPropertyChanged("PaymentDate");
				}
			}
		}

		[Column(Storage = "_PaymentStatus", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
		public int PaymentStatus
		{
			get
			{
				return _PaymentStatus;
			}
			set
			{
				if (_PaymentStatus != value)
				{
					SendPropertyChanging();
					_PaymentStatus = value;
					SendPropertyChanged("PaymentStatus");
				}
			}
		}

		/// <summary>
		/// These flags are independent of one another: setting Voided, for example, leaves Active,
		/// IsAccepted, Primary and PaymentStatus as they were.
		/// </summary>
		[Column(Storage = "_IsApproval", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 12)]
		public bool IsApproval
		{
			get
			{
				return _IsApproval;
			}
			set
			{
				if (_IsApproval != value)
				{
					SendPropertyChanging();
					_IsApproval = value;
					SendPropertyChanged("IsApproval");
				}
			}
		}

		[Column(Storage = "_IsAccepted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 13)]
		public bool IsAccepted
		{
			get
			{
				return _IsAccepted;
			}
			set
			{
				if (_IsAccepted != value)
				{
					SendPropertyChanging();
					_IsAccepted = value;
					SendPropertyChanged("IsAccepted");
				}
			}
		}

		[Column(Storage = "_Voided", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 14)]
		public bool Voided
		{
			get
			{
				return _Voided;
			}
			set
			{
				if (_Voided != value)
				{
					SendPropertyChanging();
					_Voided = value;
					SendPropertyChanged("Voided");
				}
			}
		}

		[Column(Storage = "_Primary", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
		public bool Primary
		{
			get
			{
				return _Primary;
			}
			set
			{
				if (_Primary != value)
				{
					SendPropertyChanging();
					_Primary = value;
					SendPropertyChanged("Primary");
				}
			}
		}

		[Column(Storage = "_Active", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 16)]
		public bool Active
		{
			get
			{
				return _Active;
			}
			set
			{
				if (_Active != value)
				{
					SendPropertyChanging();
					_Active = value;
					SendPropertyChanged("Active");
				}
			}
		}

		[Column(Storage = "_AuthorizeTransaction", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 17)]
		public bool AuthorizeTransaction
		{
			get
			{
				return _AuthorizeTransaction;
			}
			set
			{
				if (_AuthorizeTransaction != value)
				{
					SendPropertyChanging();
					_AuthorizeTransaction = value;
					SendPropertyChanged("AuthorizeTransaction");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayDetailedResponse", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 18)]
		public string PaymentGatewayDetailedResponse
		{
			get
			{
				return _PaymentGatewayDetailedResponse;
			}
			set
			{
				// String setters compare with !=, which compares text. The same text in another
				// string instance is no change, but null against any non-null string is a change
				// and raises both events.
				if (_PaymentGatewayDetailedResponse != value)
				{
					SendPropertyChanging();
					_PaymentGatewayDetailedResponse = value;
					SendPropertyChanged("PaymentGatewayDetailedResponse");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentRedirectUrl", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 19)]
		public string PaymentGatewayPaymentRedirectUrl
		{
			get
			{
				return _PaymentGatewayPaymentRedirectUrl;
			}
			set
			{
				if (_PaymentGatewayPaymentRedirectUrl != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentRedirectUrl = value;
					SendPropertyChanged("PaymentGatewayPaymentRedirectUrl");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentTarget", DbType = "NVarChar(256)")]
		[DataMember(Order = 20)]
		public string PaymentGatewayPaymentTarget
		{
			get
			{
				return _PaymentGatewayPaymentTarget;
			}
			set
			{
				if (_PaymentGatewayPaymentTarget != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentTarget = value;
					SendPropertyChanged("PaymentGatewayPaymentTarget");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentFormPostUrl", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 21)]
		public string PaymentGatewayPaymentFormPostUrl
		{
			get
			{
				return _PaymentGatewayPaymentFormPostUrl;
			}
			set
			{
				if (_PaymentGatewayPaymentFormPostUrl != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentFormPostUrl = value;
					SendPropertyChanged("PaymentGatewayPaymentFormPostUrl");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentFormPostTarget", DbType = "NVarChar(256)")]
		[DataMember(Order = 22)]
		public string PaymentGatewayPaymentFormPostTarget
		{
			get
			{
				return _PaymentGatewayPaymentFormPostTarget;
			}
			set
			{
				if (_PaymentGatewayPaymentFormPostTarget != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentFormPostTarget = value;
					SendPropertyChanged("PaymentGatewayPaymentFormPostTarget");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentFormPostToken", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 23)]
		public string PaymentGatewayPaymentFormPostToken
		{
			get
			{
				return _PaymentGatewayPaymentFormPostToken;
			}
			set
			{
				if (_PaymentGatewayPaymentFormPostToken != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentFormPostToken = value;
					SendPropertyChanged("PaymentGatewayPaymentFormPostToken");
				}
			}
		}

		[Column(Storage = "_UserHostAddress", DbType = "NVarChar(256)")]
		[DataMember(Order = 24)]
		public string UserHostAddress
		{
			get
			{
				return _UserHostAddress;
			}
			set
			{
				if (_UserHostAddress != value)
				{
					SendPropertyChanging();
					_UserHostAddress = value;
					SendPropertyChanged("UserHostAddress");
				}
			}
		}

		[Column(Storage = "_ClientTimeZoneOffset", DbType = "Int")]
		[DataMember(Order = 25)]
		public int? ClientTimeZoneOffset
		{
			get
			{
				return _ClientTimeZoneOffset;
			}
			set
			{
				if (!object.Equals(_ClientTimeZoneOffset, value))
				{
					SendPropertyChanging();
					_ClientTimeZoneOffset = value;
					SendPropertyChanged("ClientTimeZoneOffset");
				}
			}
		}

		[Column(Storage = "_ClientScreenHeight", DbType = "Int")]
		[DataMember(Order = 26)]
		public int? ClientScreenHeight
		{
			get
			{
				return _ClientScreenHeight;
			}
			set
			{
				if (!object.Equals(_ClientScreenHeight, value))
				{
					SendPropertyChanging();
					_ClientScreenHeight = value;
					SendPropertyChanged("ClientScreenHeight");
				}
			}
		}

		[Column(Storage = "_ClientScreenWidth", DbType = "Int")]
		[DataMember(Order = 27)]
		public int? ClientScreenWidth
		{
			get
			{
				return _ClientScreenWidth;
			}
			set
			{
				if (!object.Equals(_ClientScreenWidth, value))
				{
					SendPropertyChanging();
					_ClientScreenWidth = value;
					SendPropertyChanged("ClientScreenWidth");
				}
			}
		}

		[Column(Storage = "_ClientScreenColorDepth", DbType = "Int")]
		[DataMember(Order = 28)]
		public int? ClientScreenColorDepth
		{
			get
			{
				return _ClientScreenColorDepth;
			}
			set
			{
				if (!object.Equals(_ClientScreenColorDepth, value))
				{
					SendPropertyChanging();
					_ClientScreenColorDepth = value;
					SendPropertyChanged("ClientScreenColorDepth");
				}
			}
		}

		[Column(Storage = "_ClientLanguage", DbType = "NVarChar(256)")]
		[DataMember(Order = 29)]
		public string ClientLanguage
		{
			get
			{
				return _ClientLanguage;
			}
			set
			{
				if (_ClientLanguage != value)
				{
					SendPropertyChanging();
					_ClientLanguage = value;
					SendPropertyChanged("ClientLanguage");
				}
			}
		}

		[Column(Storage = "_ClientDevice", DbType = "NVarChar(256)")]
		[DataMember(Order = 30)]
		public string ClientDevice
		{
			get
			{
				return _ClientDevice;
			}
			set
			{
				if (_ClientDevice != value)
				{
					SendPropertyChanging();
					_ClientDevice = value;
					SendPropertyChanged("ClientDevice");
				}
			}
		}

		[Column(Storage = "_PaymentMethod", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 31)]
		public int PaymentMethod
		{
			get
			{
				return _PaymentMethod;
			}
			set
			{
				// PaymentType is derived only when the method actually changes, and only through
				// this setter. Rows loaded from the database keep their stored PaymentType, and a
				// PaymentType assigned by hand afterwards stands until the method changes again.
				if (_PaymentMethod != value)
				{
					SendPropertyChanging();
					_PaymentMethod = value;
					SendPropertyChanged("PaymentMethod");
					// The screens name a payment by its method only: vouchers and gift cards redeem a voucher,
					// point redemption points, every other method pays money.
					var method = (Methods)value;
					// The cast never fails; a number outside PaymentMethodType matches none of the
					// tests and is classed as a payment. Example: setting GiftCard makes
					// PaymentType Voucher, and PaymentType's own events follow PaymentMethod's. A
					// DataContract serializer restores PaymentType (order 6) before PaymentMethod
					// (order 31), so a restored method that differs from the fresh field's 0
					// overwrites the restored PaymentType with the derived one.
					PaymentType = method == Methods.Voucher || method == Methods.GiftCard ? (int)SalesPaymentType.Voucher
						: method == Methods.PointRedemption ? (int)SalesPaymentType.RewardsPoint : (int)SalesPaymentType.Payment;
				}
			}
		}

		[Column(Storage = "_PaymentGateway", DbType = "NVarChar(256)")]
		[DataMember(Order = 32)]
		public string PaymentGateway
		{
			get
			{
				return _PaymentGateway;
			}
			set
			{
				if (_PaymentGateway != value)
				{
					SendPropertyChanging();
					_PaymentGateway = value;
					SendPropertyChanged("PaymentGateway");
				}
			}
		}

		[Column(Storage = "_InstitutionName", DbType = "NVarChar(256)")]
		[DataMember(Order = 33)]
		public string InstitutionName
		{
			get
			{
				return _InstitutionName;
			}
			set
			{
				if (_InstitutionName != value)
				{
					SendPropertyChanging();
					_InstitutionName = value;
					SendPropertyChanged("InstitutionName");
				}
			}
		}

		[Column(Storage = "_InstitutionNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 34)]
		public string InstitutionNumber
		{
			get
			{
				return _InstitutionNumber;
			}
			set
			{
				if (_InstitutionNumber != value)
				{
					SendPropertyChanging();
					_InstitutionNumber = value;
					SendPropertyChanged("InstitutionNumber");
				}
			}
		}

		[Column(Storage = "_AccountType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 35)]
		public int AccountType
		{
			get
			{
				return _AccountType;
			}
			set
			{
				if (_AccountType != value)
				{
					SendPropertyChanging();
					_AccountType = value;
					SendPropertyChanged("AccountType");
				}
			}
		}

		[Column(Storage = "_AccountNumber", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 36)]
		public string AccountNumber
		{
			get
			{
				return _AccountNumber;
			}
			set
			{
				if (_AccountNumber != value)
				{
					SendPropertyChanging();
					_AccountNumber = value;
					SendPropertyChanged("AccountNumber");
				}
			}
		}

		[Column(Storage = "_PaymentHint", DbType = "NVarChar(256)")]
		[DataMember(Order = 37)]
		public string PaymentHint
		{
			get
			{
				return _PaymentHint;
			}
			set
			{
				if (_PaymentHint != value)
				{
					SendPropertyChanging();
					_PaymentHint = value;
					SendPropertyChanged("PaymentHint");
				}
			}
		}

		[Column(Storage = "_CreditCardNumber", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 38)]
		public string CreditCardNumber
		{
			get
			{
				return _CreditCardNumber;
			}
			set
			{
				if (_CreditCardNumber != value)
				{
					SendPropertyChanging();
					_CreditCardNumber = value;
					SendPropertyChanged("CreditCardNumber");
				}
			}
		}

		[Column(Storage = "_CreditCardHint", DbType = "NVarChar(256)")]
		[DataMember(Order = 39)]
		public string CreditCardHint
		{
			get
			{
				return _CreditCardHint;
			}
			set
			{
				if (_CreditCardHint != value)
				{
					SendPropertyChanging();
					_CreditCardHint = value;
					SendPropertyChanged("CreditCardHint");
				}
			}
		}

		[Column(Storage = "_CreditCardExpiryMonth", DbType = "NVarChar(256)")]
		[DataMember(Order = 40)]
		public string CreditCardExpiryMonth
		{
			get
			{
				return _CreditCardExpiryMonth;
			}
			set
			{
				if (_CreditCardExpiryMonth != value)
				{
					SendPropertyChanging();
					_CreditCardExpiryMonth = value;
					SendPropertyChanged("CreditCardExpiryMonth");
				}
			}
		}

		[Column(Storage = "_CreditCardExpiryYear", DbType = "NVarChar(256)")]
		[DataMember(Order = 41)]
		public string CreditCardExpiryYear
		{
			get
			{
				return _CreditCardExpiryYear;
			}
			set
			{
				if (_CreditCardExpiryYear != value)
				{
					SendPropertyChanging();
					_CreditCardExpiryYear = value;
					SendPropertyChanged("CreditCardExpiryYear");
				}
			}
		}

		[Column(Storage = "_CreditCardCvv", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 42)]
		public string CreditCardCvv
		{
			get
			{
				return _CreditCardCvv;
			}
			set
			{
				if (_CreditCardCvv != value)
				{
					SendPropertyChanging();
					_CreditCardCvv = value;
					SendPropertyChanged("CreditCardCvv");
				}
			}
		}

		[Column(Storage = "_VoucherCode", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 43)]
		public string VoucherCode
		{
			get
			{
				return _VoucherCode;
			}
			set
			{
				if (_VoucherCode != value)
				{
					SendPropertyChanging();
					_VoucherCode = value;
					SendPropertyChanged("VoucherCode");
				}
			}
		}

		[Column(Storage = "_VoucherHint", DbType = "NVarChar(256)")]
		[DataMember(Order = 44)]
		public string VoucherHint
		{
			get
			{
				return _VoucherHint;
			}
			set
			{
				if (_VoucherHint != value)
				{
					SendPropertyChanging();
					_VoucherHint = value;
					SendPropertyChanged("VoucherHint");
				}
			}
		}

		[Column(Storage = "_ProfileNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 45)]
		public string ProfileNumber
		{
			get
			{
				return _ProfileNumber;
			}
			set
			{
				if (_ProfileNumber != value)
				{
					SendPropertyChanging();
					_ProfileNumber = value;
					SendPropertyChanged("ProfileNumber");
				}
			}
		}

		[Column(Storage = "_PaymentNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 46)]
		public string PaymentNumber
		{
			get
			{
				return _PaymentNumber;
			}
			set
			{
				if (_PaymentNumber != value)
				{
					SendPropertyChanging();
					_PaymentNumber = value;
					SendPropertyChanged("PaymentNumber");
				}
			}
		}

		[Column(Storage = "_PaymentNonce", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 47)]
		public string PaymentNonce
		{
			get
			{
				return _PaymentNonce;
			}
			set
			{
				if (_PaymentNonce != value)
				{
					SendPropertyChanging();
					_PaymentNonce = value;
					SendPropertyChanged("PaymentNonce");
				}
			}
		}

		[Column(Storage = "_AuthenticationToken", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 48)]
		public string AuthenticationToken
		{
			get
			{
				return _AuthenticationToken;
			}
			set
			{
				if (_AuthenticationToken != value)
				{
					SendPropertyChanging();
					_AuthenticationToken = value;
					SendPropertyChanged("AuthenticationToken");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayProfileNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 49)]
		public string PaymentGatewayProfileNumber
		{
			get
			{
				return _PaymentGatewayProfileNumber;
			}
			set
			{
				if (_PaymentGatewayProfileNumber != value)
				{
					SendPropertyChanging();
					_PaymentGatewayProfileNumber = value;
					SendPropertyChanged("PaymentGatewayProfileNumber");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 50)]
		public string PaymentGatewayPaymentNumber
		{
			get
			{
				return _PaymentGatewayPaymentNumber;
			}
			set
			{
				if (_PaymentGatewayPaymentNumber != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentNumber = value;
					SendPropertyChanged("PaymentGatewayPaymentNumber");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentHint", DbType = "NVarChar(256)")]
		[DataMember(Order = 51)]
		public string PaymentGatewayPaymentHint
		{
			get
			{
				return _PaymentGatewayPaymentHint;
			}
			set
			{
				if (_PaymentGatewayPaymentHint != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentHint = value;
					SendPropertyChanged("PaymentGatewayPaymentHint");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayResponseCode", DbType = "Int")]
		[DataMember(Order = 52)]
		public int? PaymentGatewayResponseCode
		{
			get
			{
				return _PaymentGatewayResponseCode;
			}
			set
			{
				// Here the lifted != on int? is used instead of object.Equals. It gives the same
				// results: two nulls are equal, and null against any number is a change.
				if (_PaymentGatewayResponseCode != value)
				{
					SendPropertyChanging();
					_PaymentGatewayResponseCode = value;
					SendPropertyChanged("PaymentGatewayResponseCode");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayResponseMessage", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 53)]
		public string PaymentGatewayResponseMessage
		{
			get
			{
				return _PaymentGatewayResponseMessage;
			}
			set
			{
				if (_PaymentGatewayResponseMessage != value)
				{
					SendPropertyChanging();
					_PaymentGatewayResponseMessage = value;
					SendPropertyChanged("PaymentGatewayResponseMessage");
				}
			}
		}

		[Column(Storage = "_PaymentGatewayPaymentFormPost", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 54)]
		public string PaymentGatewayPaymentFormPost
		{
			get
			{
				return _PaymentGatewayPaymentFormPost;
			}
			set
			{
				if (_PaymentGatewayPaymentFormPost != value)
				{
					SendPropertyChanging();
					_PaymentGatewayPaymentFormPost = value;
					SendPropertyChanged("PaymentGatewayPaymentFormPost");
				}
			}
		}

		/// <summary>
		/// The payer's name and address are stored on the payment itself; no setter here reads or
		/// copies them from the linked order.
		/// </summary>
		[Column(Storage = "_FirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 55)]
		public string FirstName
		{
			get
			{
				return _FirstName;
			}
			set
			{
				if (_FirstName != value)
				{
					SendPropertyChanging();
					_FirstName = value;
					SendPropertyChanged("FirstName");
				}
			}
		}

		[Column(Storage = "_LastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 56)]
		public string LastName
		{
			get
			{
				return _LastName;
			}
			set
			{
				if (_LastName != value)
				{
					SendPropertyChanging();
					_LastName = value;
					SendPropertyChanged("LastName");
				}
			}
		}

		[Column(Storage = "_Company", DbType = "NVarChar(256)")]
		[DataMember(Order = 57)]
		public string Company
		{
			get
			{
				return _Company;
			}
			set
			{
				if (_Company != value)
				{
					SendPropertyChanging();
					_Company = value;
					SendPropertyChanged("Company");
				}
			}
		}

		[Column(Storage = "_Street", DbType = "NVarChar(256)")]
		[DataMember(Order = 58)]
		public string Street
		{
			get
			{
				return _Street;
			}
			set
			{
				if (_Street != value)
				{
					SendPropertyChanging();
					_Street = value;
					SendPropertyChanged("Street");
				}
			}
		}

		[Column(Storage = "_Unit", DbType = "NVarChar(256)")]
		[DataMember(Order = 59)]
		public string Unit
		{
			get
			{
				return _Unit;
			}
			set
			{
				if (_Unit != value)
				{
					SendPropertyChanging();
					_Unit = value;
					SendPropertyChanged("Unit");
				}
			}
		}

		[Column(Storage = "_District", DbType = "NVarChar(256)")]
		[DataMember(Order = 60)]
		public string District
		{
			get
			{
				return _District;
			}
			set
			{
				if (_District != value)
				{
					SendPropertyChanging();
					_District = value;
					SendPropertyChanged("District");
				}
			}
		}

		[Column(Storage = "_City", DbType = "NVarChar(256)")]
		[DataMember(Order = 61)]
		public string City
		{
			get
			{
				return _City;
			}
			set
			{
				if (_City != value)
				{
					SendPropertyChanging();
					_City = value;
					SendPropertyChanged("City");
				}
			}
		}

		[Column(Storage = "_SubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 62)]
		public string SubdivisionCode
		{
			get
			{
				return _SubdivisionCode;
			}
			set
			{
				if (_SubdivisionCode != value)
				{
					SendPropertyChanging();
					_SubdivisionCode = value;
					SendPropertyChanged("SubdivisionCode");
				}
			}
		}

		[Column(Storage = "_PostalCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 63)]
		public string PostalCode
		{
			get
			{
				return _PostalCode;
			}
			set
			{
				if (_PostalCode != value)
				{
					SendPropertyChanging();
					_PostalCode = value;
					SendPropertyChanged("PostalCode");
				}
			}
		}

		[Column(Storage = "_CountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 64)]
		public string CountryCode
		{
			get
			{
				return _CountryCode;
			}
			set
			{
				if (_CountryCode != value)
				{
					SendPropertyChanging();
					_CountryCode = value;
					SendPropertyChanged("CountryCode");
				}
			}
		}

		[Column(Storage = "_Email", DbType = "NVarChar(256)")]
		[DataMember(Order = 65)]
		public string Email
		{
			get
			{
				return _Email;
			}
			set
			{
				if (_Email != value)
				{
					SendPropertyChanging();
					_Email = value;
					SendPropertyChanged("Email");
				}
			}
		}

		[Column(Storage = "_Phone", DbType = "NVarChar(256)")]
		[DataMember(Order = 66)]
		public string Phone
		{
			get
			{
				return _Phone;
			}
			set
			{
				if (_Phone != value)
				{
					SendPropertyChanging();
					_Phone = value;
					SendPropertyChanged("Phone");
				}
			}
		}

		/// <summary>
		/// No setter stamps these dates. CreateDate and UpdateDate change only when assigned, and
		/// changing any other property leaves UpdateDate as it was.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 67)]
		public DateTime CreateDate
		{
			get
			{
				return _CreateDate;
			}
			set
			{
				if (_CreateDate != value)
				{
					SendPropertyChanging();
					_CreateDate = value;
					SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage = "_UpdateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 68)]
		public DateTime UpdateDate
		{
			get
			{
				return _UpdateDate;
			}
			set
			{
				if (_UpdateDate != value)
				{
					SendPropertyChanging();
					_UpdateDate = value;
					SendPropertyChanged("UpdateDate");
				}
			}
		}

		/// <summary>
		/// AutoSync.Always reloads this stamp after every insert and update. Because it is marked
		/// IsVersion, LINQ to SQL checks this column alone for a conflicting change. The setter
		/// compares arrays by reference, so a new array holding the same bytes still raises both
		/// events.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 69)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		[Association(Name = "SalesOrder_SalesPayment_SalesOrder", Storage = "_SalesOrder", ThisKey = "SalesOrderID", OtherKey = "SalesOrderID", IsForeignKey = true)]
		public SalesOrder SalesOrder
		{
			get
			{
				return _SalesOrder.Entity;
			}
			set
			{
				SalesOrder previousValue = _SalesOrder.Entity;
				// Runs when the order really changes, and also on the first assignment of any
				// value, even null on a fresh payment. After that the link counts as assigned, so
				// SalesOrderID can no longer be set directly.
				if ((object)previousValue != value || !_SalesOrder.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					// The link is cleared first, so the getter already returns null while the
					// payment is removed from the old order's SalesPayments.
					if (previousValue != null)
					{
						_SalesOrder.Entity = null;
						previousValue.SalesPayments.Remove(this);
					}
					// Example: moving a payment from an order with SalesOrderID 10 to one with 12
					// removes it from the first order's SalesPayments, adds it to the second's,
					// and sets the key to 12. The key is written to the field rather than through
					// SalesOrderID, which would throw now that the link is assigned and would
					// raise separate events.
					_SalesOrder.Entity = value;
					if (value != null)
					{
						value.SalesPayments.Add(this);
						_SalesOrderID = value.SalesOrderID;
					}
					else
					{
						// Detaching from every order leaves the key at 0.
						_SalesOrderID = default(int);
					}
					SendPropertyChanged("SalesOrder");
				}
			}
		}

		/// <summary>
		/// Runs before any member is restored, since neither serializer calls the constructor.
		/// Re-running Initialize empties the order link and runs OnCreated, just as construction
		/// does. It is hidden from editor completion because only a serializer is expected to call
		/// it.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
