/*
 * Maps one row of a customer's address book to a LINQ to SQL entity whose setters raise change
 * notifications only when the value really changes. Each address is tied to a portal and a user by
 * plain integer ids with no loaded references, so Initialize has nothing to set up. A rowversion
 * column gives optimistic concurrency: an update succeeds only if the row still carries the
 * version that was read with it.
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
	/// An address kept in a customer's address book; one may be the primary billing and one the primary shipping address.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_UserAddress")]
	[DataContract]
	[Serializable]
	public partial class UserAddress : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by every change notification; listeners learn only that something is about to
		/// change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _UserAddressID;
		private int _PortalID;
		private int _UserID;
		private string _FirstName;
		private string _LastName;
		private string _Company;
		private string _Street;
		private string _City;
		private string _SubdivisionCode;
		private string _PostalCode;
		private string _CountryCode;
		private string _Email;
		private string _Phone;
		private bool _PrimaryBilling;
		private bool _PrimaryShipping;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;

		/// <summary>
		/// Not serialized, so a deserialized address starts with both events null and no
		/// subscribers.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Virtual, so a subclass can override how notifications are raised; the null check lets
		/// setters run on an address that nothing tracks.
		/// </summary>
		public virtual void SendPropertyChanging()
		{
			if (PropertyChanging != null)
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		public virtual void SendPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public UserAddress()
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		/// <summary>
		/// Identity key written by the database; after SubmitChanges inserts the row,
		/// AutoSync.OnInsert copies the new value here, so it is 0 on an address not yet saved.
		/// </summary>
		[Column(Storage = "_UserAddressID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int UserAddressID
		{
			get
			{
				return _UserAddressID;
			}
			set
			{
				if (_UserAddressID != value)
				{
					SendPropertyChanging();
					_UserAddressID = value;
					SendPropertyChanged("UserAddressID");
				}
			}
		}

		/// <summary>
		/// Required like UserID but not checked here: if left at 0, the row is inserted with portal
		/// 0.
		/// </summary>
		[Column(Storage = "_PortalID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 2)]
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
		[DataMember(Order = 3)]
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
		/// Optional text column of at most 256 characters; longer input is not cut here, and SQL
		/// Server rejects it when changes are submitted.
		/// </summary>
		[Column(Storage = "_FirstName", DbType = "NVarChar(256)")]
		[DataMember(Order = 4)]
		public string FirstName
		{
			get
			{
				return _FirstName;
			}
			set
			{
				// Strings compare by value, so assigning an equal string raises no notification
				// and does not mark the address changed.
				if (_FirstName != value)
				{
					SendPropertyChanging();
					_FirstName = value;
					SendPropertyChanged("FirstName");
				}
			}
		}

		[Column(Storage = "_LastName", DbType = "NVarChar(256)")]
		[DataMember(Order = 5)]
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
		[DataMember(Order = 6)]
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
		[DataMember(Order = 7)]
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

		[Column(Storage = "_City", DbType = "NVarChar(256)")]
		[DataMember(Order = 8)]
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
		[DataMember(Order = 9)]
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
		[DataMember(Order = 10)]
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
		[DataMember(Order = 11)]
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
		[DataMember(Order = 12)]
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
		[DataMember(Order = 13)]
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
		/// Setting this on one address changes no other address of the same user.
		/// </summary>
		[Column(Storage = "_PrimaryBilling", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 14)]
		public bool PrimaryBilling
		{
			get
			{
				return _PrimaryBilling;
			}
			set
			{
				if (_PrimaryBilling != value)
				{
					SendPropertyChanging();
					_PrimaryBilling = value;
					SendPropertyChanged("PrimaryBilling");
				}
			}
		}

		[Column(Storage = "_PrimaryShipping", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 15)]
		public bool PrimaryShipping
		{
			get
			{
				return _PrimaryShipping;
			}
			set
			{
				if (_PrimaryShipping != value)
				{
					SendPropertyChanging();
					_PrimaryShipping = value;
					SendPropertyChanged("PrimaryShipping");
				}
			}
		}

		/// <summary>
		/// Not generated by the database, so the caller must set it before inserting; the default
		/// DateTime.MinValue (year 1) lies before 1753, the earliest SQL datetime, and the insert
		/// would fail.
		/// </summary>
		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 16)]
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

		/// <summary>
		/// Also written by the caller; nothing in this class refreshes it when other properties
		/// change.
		/// </summary>
		[Column(Storage = "_UpdateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 17)]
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
		/// IsVersion makes LINQ to SQL add this value to the WHERE clause of updates and deletes,
		/// and AutoSync.Always reads the new value back after each insert and update; if another
		/// writer changed the row first, SubmitChanges reports a change conflict.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 18)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				// Compares array references, not contents, so a new array holding the same bytes
				// still counts as a change.
				if (_RowVersion != value)
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}


		/// <summary>
		/// Called before the serializer fills any field, so whatever Initialize sets is in place
		/// before the stored data arrives.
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
