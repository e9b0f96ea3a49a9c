/*
 * Maps a wish list row for LINQ to SQL and for data-contract and binary serialization, raising
 * change notifications so a DataContext can track edits. Every scalar setter compares the new
 * value with its field and, only on a difference, raises PropertyChanging, writes the field, then
 * raises PropertyChanged with the property's name. Detail lines sit in an EntitySet whose attach
 * and detach callbacks set each WishListDetail's back-reference, so adding or removing a line from
 * either side keeps both sides in step. Initialize builds that set and must run both from the
 * constructor and before deserialization, because the set itself is never serialized.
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
	/// A customer's wish list or gift registry, with the event it is for and where gifts are shipped.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_WishList")]
	[DataContract]
	[Serializable]
	public partial class WishList : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name is raised for every PropertyChanging, so
		/// no arguments are allocated per change and listeners learn only that the entity is about
		/// to change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		/// <summary>
		/// Backing fields named in each Column's Storage, so LINQ to SQL reads and writes them
		/// directly when it loads rows, without the setters and their notifications.
		/// </summary>
		private int _WishListID;
		private Guid _WishListGUID;
		private int _PortalID;
		private int _UserID;
		private int _WishListType;
		private string _Name;
		private bool _Published;
		/// <summary>
		/// Null when the list has no event date; the column allows null.
		/// </summary>
		private DateTime? _EventDate;
		private string _EventCity;
		private string _EventSubdivisionCode;
		private string _EventCountryCode;
		/// <summary>
		/// Kept as an XElement mapped to an Xml column rather than as text.
		/// </summary>
		private XElement _PersonalMessage;
		private string _RegistrantFirstName;
		private string _RegistrantLastName;
		private string _Registrant2FirstName;
		private string _Registrant2LastName;
		private string _ShippingCompany;
		private string _ShippingFirstName;
		private string _ShippingLastName;
		private string _ShippingStreet;
		private string _ShippingCity;
		private string _ShippingSubdivisionCode;
		private string _ShippingPostalCode;
		private string _ShippingCountryCode;
		private string _ShippingEmail;
		private string _ShippingPhone;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		/// <summary>
		/// Generated by the database and used as the concurrency token; see the RowVersion
		/// property.
		/// </summary>
		private byte[] _RowVersion;
		/// <summary>
		/// Left out of binary serialization; OnDeserializing rebuilds it empty, so a deserialized
		/// list carries no detail lines.
		/// </summary>
		[NonSerialized]
		private EntitySet<WishListDetail> _WishListDetails;

		/// <summary>
		/// The field: target puts NonSerialized on the delegate fields behind both events, so
		/// subscribers are not serialized along with the entity.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before a field changes, always with the shared empty-name arguments; virtual so a
		/// subclass can intercept it.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Raised after the field has changed, with a new arguments object naming the property.
		/// </summary>
		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public WishList()
		{
			Initialize();
		}

		/// <summary>
		/// Creates the detail set with the callbacks that point each detail's WishList at this
		/// list; called from the constructor and from OnDeserializing.
		/// </summary>
		private void Initialize()
		{
			_WishListDetails = new EntitySet<WishListDetail>(attach_WishListDetails, detach_WishListDetails);
		}

		/// <summary>
		/// Identity key: the database assigns it on insert and AutoSync.OnInsert copies it back, so
		/// it stays 0 until the row is saved.
		/// </summary>
		[Column(Storage = "_WishListID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int WishListID
		{
			get
			{
				return _WishListID;
			}
			set
			{
				// As in every scalar setter here, an equal value raises no events, so assigning
				// the same value leaves the entity unmarked.
				if (_WishListID != value)
				{
					SendPropertyChanging();
					_WishListID = value;
					SendPropertyChanged("WishListID");
				}
			}
		}

		[Column(Storage = "_WishListGUID", DbType = "UniqueIdentifier NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
		public Guid WishListGUID
		{
			get
			{
				return _WishListGUID;
			}
			set
			{
				if (_WishListGUID != value)
				{
					SendPropertyChanging();
					_WishListGUID = value;
					SendPropertyChanged("WishListGUID");
				}
			}
		}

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
		/// Stored as a plain int; WishListTypes below names the value used for a wish list.
		/// </summary>
		[Column(Storage = "_WishListType", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 5)]
		public int WishListType
		{
			get
			{
				return _WishListType;
			}
			set
			{
				if (_WishListType != value)
				{
					SendPropertyChanging();
					_WishListType = value;
					SendPropertyChanged("WishListType");
				}
			}
		}

		[Column(Storage = "_Name", DbType = "NVarChar(256)")]
		[DataMember(Order = 6)]
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if (_Name != value)
				{
					SendPropertyChanging();
					_Name = value;
					SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage = "_Published", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public bool Published
		{
			get
			{
				return _Published;
			}
			set
			{
				if (_Published != value)
				{
					SendPropertyChanging();
					_Published = value;
					SendPropertyChanged("Published");
				}
			}
		}

		[Column(Storage = "_EventDate", DbType = "DateTime")]
		[DataMember(Order = 8)]
		public DateTime? EventDate
		{
			get
			{
				return _EventDate;
			}
			set
			{
				// object.Equals compares the nullable values, so null to null is no change while
				// null to a date, or one date to another, is.
				if (!object.Equals(_EventDate, value))
				{
					SendPropertyChanging();
					_EventDate = value;
					SendPropertyChanged("EventDate");
				}
			}
		}

		[Column(Storage = "_EventCity", DbType = "NVarChar(256)")]
		[DataMember(Order = 9)]
		public string EventCity
		{
			get
			{
				return _EventCity;
			}
			set
			{
				if (_EventCity != value)
				{
					SendPropertyChanging();
					_EventCity = value;
					SendPropertyChanged("EventCity");
				}
			}
		}

		[Column(Storage = "_EventSubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 10)]
		public string EventSubdivisionCode
		{
			get
			{
				return _EventSubdivisionCode;
			}
			set
			{
				if (_EventSubdivisionCode != value)
				{
					SendPropertyChanging();
					_EventSubdivisionCode = value;
					SendPropertyChanged("EventSubdivisionCode");
				}
			}
		}

		[Column(Storage = "_EventCountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 11)]
		public string EventCountryCode
		{
			get
			{
				return _EventCountryCode;
			}
			set
			{
				if (_EventCountryCode != value)
				{
					SendPropertyChanging();
					_EventCountryCode = value;
					SendPropertyChanged("EventCountryCode");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never keeps this Xml column out of the optimistic concurrency check on
		/// update.
		/// </summary>
		[Column(Storage = "_PersonalMessage", DbType = "Xml", UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 12)]
		public XElement PersonalMessage
		{
			get
			{
				return _PersonalMessage;
			}
			set
			{
				// Compared by reference, so a different XElement with the same content still
				// counts as a change, while an element edited in place raises nothing.
				if (_PersonalMessage != value)
				{
					SendPropertyChanging();
					_PersonalMessage = value;
					SendPropertyChanged("PersonalMessage");
				}
			}
		}

		[Column(Storage = "_RegistrantFirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 13)]
		public string RegistrantFirstName
		{
			get
			{
				return _RegistrantFirstName;
			}
			set
			{
				if (_RegistrantFirstName != value)
				{
					SendPropertyChanging();
					_RegistrantFirstName = value;
					SendPropertyChanged("RegistrantFirstName");
				}
			}
		}

		[Column(Storage = "_RegistrantLastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 14)]
		public string RegistrantLastName
		{
			get
			{
				return _RegistrantLastName;
			}
			set
			{
				if (_RegistrantLastName != value)
				{
					SendPropertyChanging();
					_RegistrantLastName = value;
					SendPropertyChanged("RegistrantLastName");
				}
			}
		}

		[Column(Storage = "_Registrant2FirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 15)]
		public string Registrant2FirstName
		{
			get
			{
				return _Registrant2FirstName;
			}
			set
			{
				if (_Registrant2FirstName != value)
				{
					SendPropertyChanging();
					_Registrant2FirstName = value;
					SendPropertyChanged("Registrant2FirstName");
				}
			}
		}

		[Column(Storage = "_Registrant2LastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 16)]
		public string Registrant2LastName
		{
			get
			{
				return _Registrant2LastName;
			}
			set
			{
				if (_Registrant2LastName != value)
				{
					SendPropertyChanging();
					_Registrant2LastName = value;
					SendPropertyChanged("Registrant2LastName");
				}
			}
		}

		[Column(Storage = "_ShippingCompany", DbType = "NVarChar(256)")]
		[DataMember(Order = 17)]
		public string ShippingCompany
		{
			get
			{
				return _ShippingCompany;
			}
			set
			{
				if (_ShippingCompany != value)
				{
					SendPropertyChanging();
					_ShippingCompany = value;
					SendPropertyChanged("ShippingCompany");
				}
			}
		}

		[Column(Storage = "_ShippingFirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 18)]
		public string ShippingFirstName
		{
			get
			{
				return _ShippingFirstName;
			}
			set
			{
				if (_ShippingFirstName != value)
				{
					SendPropertyChanging();
					_ShippingFirstName = value;
					SendPropertyChanged("ShippingFirstName");
				}
			}
		}

		[Column(Storage = "_ShippingLastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 19)]
		public string ShippingLastName
		{
			get
			{
				return _ShippingLastName;
			}
			set
			{
				if (_ShippingLastName != value)
				{
					SendPropertyChanging();
					_ShippingLastName = value;
					SendPropertyChanged("ShippingLastName");
				}
			}
		}

		[Column(Storage = "_ShippingStreet", DbType = "NVarChar(256)")]
		[DataMember(Order = 20)]
		public string ShippingStreet
		{
			get
			{
				return _ShippingStreet;
			}
			set
			{
				if (_ShippingStreet != value)
				{
					SendPropertyChanging();
					_ShippingStreet = value;
					SendPropertyChanged("ShippingStreet");
				}
			}
		}

		[Column(Storage = "_ShippingCity", DbType = "NVarChar(256)")]
		[DataMember(Order = 21)]
		public string ShippingCity
		{
			get
			{
				return _ShippingCity;
			}
			set
			{
				if (_ShippingCity != value)
				{
					SendPropertyChanging();
					_ShippingCity = value;
					SendPropertyChanged("ShippingCity");
				}
			}
		}

		[Column(Storage = "_ShippingSubdivisionCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 22)]
		public string ShippingSubdivisionCode
		{
			get
			{
				return _ShippingSubdivisionCode;
			}
			set
			{
				if (_ShippingSubdivisionCode != value)
				{
					SendPropertyChanging();
					_ShippingSubdivisionCode = value;
					SendPropertyChanged("ShippingSubdivisionCode");
				}
			}
		}

		[Column(Storage = "_ShippingPostalCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 23)]
		public string ShippingPostalCode
		{
			get
			{
				return _ShippingPostalCode;
			}
			set
			{
				if (_ShippingPostalCode != value)
				{
					SendPropertyChanging();
					_ShippingPostalCode = value;
					SendPropertyChanged("ShippingPostalCode");
				}
			}
		}

		[Column(Storage = "_ShippingCountryCode", DbType = "NVarChar(256)")]
		[DataMember(Order = 24)]
		public string ShippingCountryCode
		{
			get
			{
				return _ShippingCountryCode;
			}
			set
			{
				if (_ShippingCountryCode != value)
				{
					SendPropertyChanging();
					_ShippingCountryCode = value;
					SendPropertyChanged("ShippingCountryCode");
				}
			}
		}

		[Column(Storage = "_ShippingEmail", DbType = "NVarChar(256)")]
		[DataMember(Order = 25)]
		public string ShippingEmail
		{
			get
			{
				return _ShippingEmail;
			}
			set
			{
				if (_ShippingEmail != value)
				{
					SendPropertyChanging();
					_ShippingEmail = value;
					SendPropertyChanged("ShippingEmail");
				}
			}
		}

		[Column(Storage = "_ShippingPhone", DbType = "NVarChar(256)")]
		[DataMember(Order = 26)]
		public string ShippingPhone
		{
			get
			{
				return _ShippingPhone;
			}
			set
			{
				if (_ShippingPhone != value)
				{
					SendPropertyChanging();
					_ShippingPhone = value;
					SendPropertyChanged("ShippingPhone");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 27)]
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
		[DataMember(Order = 28)]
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
		/// IsVersion makes this the concurrency token checked on update and delete, and
		/// AutoSync.Always reads it back after every insert and update.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 29)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// Compared by array reference, so only assigning a different array raises the
				// events.
				if (_RowVersion != value)
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// One-to-many link to the detail rows whose WishListID equals this list's WishListID.
		/// </summary>
		[Association(Name = "WishList_WishListDetail", Storage = "_WishListDetails", ThisKey = "WishListID", OtherKey = "WishListID")]
		public EntitySet<WishListDetail> WishListDetails
		{
			get
			{
				return _WishListDetails;
			}
			set
			{
				// Assign fills the existing set from the given items instead of replacing it, so
				// the set built in Initialize, with its callbacks, stays in place.
				_WishListDetails.Assign(value);
			}
		}

		/// <summary>
		/// Runs when a detail joins the set; setting its WishList also copies this list's
		/// WishListID into the detail.
		/// </summary>
		private void attach_WishListDetails(WishListDetail entity)
		{
			SendPropertyChanging();
			entity.WishList = this;
		}

		/// <summary>
		/// Runs when a detail leaves the set; clearing its WishList also resets the detail's
		/// WishListID to 0.
		/// </summary>
		private void detach_WishListDetails(WishListDetail entity)
		{
			SendPropertyChanging();
			entity.WishList = null;
		}


		/// <summary>
		/// Values of WishListType.
		/// </summary>
		public static class WishListTypes
		{
			/// <summary>
			/// The WishList member of the WishListType enum as an int constant, so it can be
			/// compared with the int WishListType property.
			/// </summary>
			public const int Wishlist = (int)SolmeTec.WishListType.WishList;
		}

		/// <summary>
		/// Runs before the serialized fields are read back; the detail set it creates stays empty
		/// because its field is never serialized.
		/// </summary>
		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
