/*
 * Maps one stored payment record of a user to an object that the data context loads, tracks and
 * saves, and that data contract or binary serialization can carry. The row holds its owner (portal
 * and user), a numeric payment method code, bank account, card and voucher values with their
 * hints, the numbers and last response from a payment gateway, and a billing name and address.
 * Every setter raises PropertyChanging, assigns, then raises PropertyChanged, and only when the
 * value differs. The database supplies the identity and row version; every other column, including
 * the GUID and both dates, holds what the caller set before submitting.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// A payment method a customer keeps on file; a gateway profile holds the card, this row its hint.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_UserPayment")]
	[DataContract]
	[Serializable]
	public partial class UserPayment : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One static argument object with an empty property name is reused for every changing
		/// notification, so setters allocate nothing before a change, and listeners are not told
		/// which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _UserPaymentID;
		private Guid _UserPaymentGUID;
		private int _PortalID;
		private int _UserID;
		private bool _Deleted;
		private string _BusinessTaxNumber;
		private int _PaymentMethod;
		private string _PaymentGateway;
		private string _InstitutionName;
		private string _InstitutionNumber;
		private int _AccountType;
		/// <summary>
		/// Account, card, CVV, voucher, nonce and token fields map to NVarChar(MAX) columns, so
		/// their length is unbounded, while the hints and gateway numbers map to NVarChar(256)
		/// columns.
		/// </summary>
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
		/// <summary>
		/// The only numeric fields besides the keys and owner IDs are the payment method, account
		/// type and gateway response codes; this class gives none of their values a meaning.
		/// </summary>
		private int _PaymentGatewayResponseCode;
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
		private byte[] _RowVersion;

		/// <summary>
		/// Handlers are not serialized with the object, so a deserialized copy has no subscribers
		/// until a context attaches it again.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Must run before the field changes, because LINQ to SQL copies the original values on the
		/// first changing notification. An assignment made without it would not be detected as an
		/// update.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after assignment, with the property name, so data-bound listeners can refresh
		/// that one value.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Only runs the creation hook; every field starts at its type default, so strings are null
		/// and numeric codes are 0.
		/// </summary>
		public UserPayment()
		{
			Initialize();
		}

		private void Initialize()
		{
			OnCreated();
		}

		/// <summary>
		/// A partial method without a body here. If no other part of the class implements it, the
		/// compiler removes the call.
		/// </summary>
		partial void OnCreated();

		/// <summary>
		/// The database generates the identity on insert, and AutoSync.OnInsert writes it back
		/// after the submit, so new objects read 0 until saved. UpdateCheck.Never leaves it out of
		/// conflict checks.
		/// </summary>
		[Column(Storage = "_UserPaymentID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int UserPaymentID
		{
			get
			{
				return _UserPaymentID;
			}
			set
			{
				// Setters return early when the value is unchanged, so reassigning an equal value
				// never marks the row as modified.
				if (_UserPaymentID != value)
				{
					SendPropertyChanging();
					_UserPaymentID = value;
					SendPropertyChanged("UserPaymentID");
				}
			}
		}

		/// <summary>
		/// Not generated by the database: whatever GUID the caller sets before the insert is what
		/// gets stored. The column is NOT NULL, so a value is always written.
		/// </summary>
		[Column(Storage = "_UserPaymentGUID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public Guid UserPaymentGUID
		{
			get
			{
				return _UserPaymentGUID;
			}
			set
			{
				if (_UserPaymentGUID != value)
				{
					SendPropertyChanging();
					_UserPaymentGUID = value;
					SendPropertyChanged("UserPaymentGUID");
				}
			}
		}

		/// <summary>
		/// PortalID and UserID are plain NOT NULL ints with no association mapped, so the context
		/// does not load or check the portal or user they point to.
		/// </summary>
		[Column(Storage = "_PortalID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int PortalID
		{
			get
			{
				return _PortalID;
			}
			set
			{
				if (_PortalID != value)
				{
					SendPropertyChanging();
					_PortalID = value;
					SendPropertyChanged("PortalID");
				}
			}
		}

		[Column(Storage = "_UserID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int UserID
		{
			get
			{
				return _UserID;
			}
			set
			{
				if (_UserID != value)
				{
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		/// <summary>
		/// A NOT NULL flag that starts false. This class never reads it, so only queries that
		/// filter on it hide flagged rows.
		/// </summary>
		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public bool Deleted
		{
			get
			{
				return _Deleted;
			}
			set
			{
				if (_Deleted != value)
				{
					SendPropertyChanging();
					_Deleted = value;
					SendPropertyChanged("Deleted");
				}
			}
		}

		/// <summary>
		/// Like the other NVarChar(256) columns, a value longer than 256 characters is sent to the
		/// server as is, and SQL Server rejects the save.
		/// </summary>
		[Column(Storage = "_BusinessTaxNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 6)]
		public string BusinessTaxNumber
		{
			get
			{
				return _BusinessTaxNumber;
			}
			set
			{
				if (_BusinessTaxNumber != value)
				{
					SendPropertyChanging();
					_BusinessTaxNumber = value;
					SendPropertyChanged("BusinessTaxNumber");
				}
			}
		}

		/// <summary>
		/// An int code, not a reference to a PaymentMethod row: the property shares the name of the
		/// PaymentMethod entity type, but no association is mapped, and the column defaults to 0.
		/// </summary>
		[Column(Storage = "_PaymentMethod", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public int PaymentMethod
		{
			get
			{
				return _PaymentMethod;
			}
			set
			{
				if (_PaymentMethod != value)
				{
					SendPropertyChanging();
					_PaymentMethod = value;
					SendPropertyChanged("PaymentMethod");
				}
			}
		}

		/// <summary>
		/// Free text up to 256 characters; no code here restricts it to a known set.
		/// </summary>
		[Column(Storage = "_PaymentGateway", DbType = "NVarChar(256)")]
		[DataMember(Order = 8)]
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
		[DataMember(Order = 9)]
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
		[DataMember(Order = 10)]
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

		/// <summary>
		/// An int code stored NOT NULL, so a record without a bank account still saves 0 here.
		/// </summary>
		[Column(Storage = "_AccountType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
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

		/// <summary>
		/// Unbounded text column; the value is stored as given, since the setter does no formatting
		/// or checks.
		/// </summary>
		[Column(Storage = "_AccountNumber", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 12)]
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

		/// <summary>
		/// PaymentHint, CreditCardHint and VoucherHint are separate 256-character columns, each set
		/// on its own; no code here derives a hint from the full value.
		/// </summary>
		[Column(Storage = "_PaymentHint", DbType = "NVarChar(256)")]
		[DataMember(Order = 13)]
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

		/// <summary>
		/// Carries a DataMember like every column, so data contract serialization of a UserPayment
		/// includes this value along with the CVV and the other account fields.
		/// </summary>
		[Column(Storage = "_CreditCardNumber", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 14)]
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
		[DataMember(Order = 15)]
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

		/// <summary>
		/// Month and year are kept as strings rather than numbers, so no range or format is
		/// enforced; any text up to 256 characters is accepted.
		/// </summary>
		[Column(Storage = "_CreditCardExpiryMonth", DbType = "NVarChar(256)")]
		[DataMember(Order = 16)]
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
		[DataMember(Order = 17)]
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

		/// <summary>
		/// Unbounded text column, set and stored like the card number.
		/// </summary>
		[Column(Storage = "_CreditCardCvv", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 18)]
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

		/// <summary>
		/// Unbounded text column; the matching VoucherHint below is limited to 256 characters.
		/// </summary>
		[Column(Storage = "_VoucherCode", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 19)]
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
		[DataMember(Order = 20)]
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

		/// <summary>
		/// ProfileNumber and PaymentNumber are separate columns from the PaymentGateway-prefixed
		/// profile and payment numbers further down, and the class does not copy one pair into the
		/// other.
		/// </summary>
		[Column(Storage = "_ProfileNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 21)]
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
		[DataMember(Order = 22)]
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

		/// <summary>
		/// The nonce and authentication token use unbounded columns, so long values fit without
		/// truncation.
		/// </summary>
		[Column(Storage = "_PaymentNonce", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 23)]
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
		[DataMember(Order = 24)]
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

		/// <summary>
		/// A 256-character column; the setter stores the value exactly as given.
		/// </summary>
		[Column(Storage = "_PaymentGatewayProfileNumber", DbType = "NVarChar(256)")]
		[DataMember(Order = 25)]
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
		[DataMember(Order = 26)]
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
		[DataMember(Order = 27)]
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

		/// <summary>
		/// NOT NULL int, so a row saved before any gateway call holds 0 here.
		/// </summary>
		[Column(Storage = "_PaymentGatewayResponseCode", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 28)]
		public int PaymentGatewayResponseCode
		{
			get
			{
				return _PaymentGatewayResponseCode;
			}
			set
			{
				if (_PaymentGatewayResponseCode != value)
				{
					SendPropertyChanging();
					_PaymentGatewayResponseCode = value;
					SendPropertyChanged("PaymentGatewayResponseCode");
				}
			}
		}

		/// <summary>
		/// An unbounded column, so a response message of any length fits without truncation.
		/// </summary>
		[Column(Storage = "_PaymentGatewayResponseMessage", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 29)]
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

		/// <summary>
		/// An unbounded column for a whole form-post body; nothing here parses it.
		/// </summary>
		[Column(Storage = "_PaymentGatewayPaymentFormPost", DbType = "NVarChar(MAX)")]
		[DataMember(Order = 30)]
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
		/// The name, company and address block that follows is eleven independent 256-character
		/// columns; none is required by the mapping, so any may be null.
		/// </summary>
		[Column(Storage = "_FirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 31)]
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
		[DataMember(Order = 32)]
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
		[DataMember(Order = 33)]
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
		[DataMember(Order = 34)]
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
		[DataMember(Order = 35)]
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
		[DataMember(Order = 36)]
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
		[DataMember(Order = 37)]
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

		/// <summary>
		/// Subdivision and country codes are free text up to 256 characters; nothing here checks
		/// them against a list.
		/// </summary>
		[Column(Storage = "_SubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 38)]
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
		[DataMember(Order = 39)]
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
		[DataMember(Order = 40)]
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
		[DataMember(Order = 41)]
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
		[DataMember(Order = 42)]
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
		/// Not generated by the database, so both dates must be set before an insert; a DateTime
		/// left at year 1 falls below SQL Server's DateTime range, and the insert fails.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 43)]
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
		[DataMember(Order = 44)]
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
		/// The server writes this rowversion on every insert and update, and AutoSync.Always copies
		/// it back, so it matches the saved row. As the version column, it is what LINQ to SQL
		/// compares to detect update and delete conflicts.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 45)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// object.Equals on arrays compares references, so a new array with identical bytes
				// still raises both events.
				if (!object.Equals(_RowVersion, value))
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// Deserialization bypasses the constructor, so this callback calls Initialize, and
		/// deserialized objects get the same OnCreated step as new ones.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			Initialize();
		}
	}
}
