/*
 * Maps a row of dbo.SolmeTec_Fund for LINQ to SQL and the data contract serializer, holding a
 * user's amount and status along with its history rows. Each column setter raises PropertyChanging
 * before the write and PropertyChanged after it, and only when the value differs, so a data
 * context can track edits. The User and FundHistories links keep both ends in step through the
 * attach and detach callbacks and the reference setters, and UserID follows the User reference.
 * Serialization hooks flip a flag that hides an unloaded history set, and they rebuild the link
 * fields, which are not serialized, before deserializing.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	[DataContract]
	[Table(Name = "dbo.SolmeTec_Fund")]
	[KnownType(typeof(Fund))]
	[Serializable]
	public class Fund : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by every changing notification. Its property name is empty, so listeners learn
		/// only that some value on this fund is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs;

		private int _FundID;

		private int _PortalID;

		private int _UserID;

		private bool _Deleted;

		private decimal _Amount;

		private int _Status;

		private DateTime _CreateDate;

		private DateTime _UpdateDate;

		private byte[] _RowVersion;

		private string _AdminNotes;

		[NonSerialized]
		private EntitySet<FundHistory> _FundHistories;

		[NonSerialized]
		private EntityRef<User> _User;

		/// <summary>
		/// True only between OnSerializing and OnSerialized, and read only by the FundHistories
		/// getter.
		/// </summary>
		private bool serializing;

		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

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

		public Fund()
		{
			Initialize();
		}

		/// <summary>
		/// Builds the history set with this class's attach and detach callbacks, so adding or
		/// removing a FundHistory also sets or clears that row's Fund. It runs from the constructor
		/// and again before deserializing, because the link fields are not serialized.
		/// </summary>
		private void Initialize()
		{
			_FundHistories = new EntitySet<FundHistory>(attach_FundHistories, detach_FundHistories);
			_User = default(EntityRef<User>);
		}

		/// <summary>
		/// The database fills in this identity key, and AutoSync.OnInsert copies the new value back
		/// after an insert.
		/// </summary>
		[Column(Storage = "_FundID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int FundID
		{
			get
			{
				return _FundID;
			}
			set
			{
				if (_FundID != value)
				{
					SendPropertyChanging();
					_FundID = value;
					SendPropertyChanged("FundID");
				}
			}
		}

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

		[DataMember(Order = 3)]
		[Column(Storage = "_UserID", DbType = "Int NOT NULL", CanBeNull = false)]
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
					// Once a User is loaded or assigned, the key can only change through the User
					// property, which keeps UserID and the reference in agreement.
					if (_User.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_UserID = value;
					SendPropertyChanged("UserID");
				}
			}
		}

		[DataMember(Order = 4)]
		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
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

		[DataMember(Order = 5)]
		[Column(Storage = "_Amount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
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

		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 6)]
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if (_Status != value)
				{
					SendPropertyChanging();
					_Status = value;
					SendPropertyChanged("Status");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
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
		[DataMember(Order = 8)]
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
		/// LINQ to SQL compares this database-generated row version on update to detect concurrent
		/// edits. AutoSync.Always reloads it after every insert and update.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 9)]
		public byte[] RowVersion
		{
			get
			{
				return _RowVersion;
			}
			set
			{
				if (_RowVersion != value)
				{
					SendPropertyChanging();
					_RowVersion = value;
					SendPropertyChanged("RowVersion");
				}
			}
		}

		[DataMember(Order = 10)]
		[Column(Storage = "_AdminNotes", DbType = "NVarChar(4000)")]
		public string AdminNotes
		{
			get
			{
				return _AdminNotes;
			}
			set
			{
				if (_AdminNotes != value)
				{
					SendPropertyChanging();
					_AdminNotes = value;
					SendPropertyChanged("AdminNotes");
				}
			}
		}

		[Association(Name = "Fund_FundHistory", Storage = "_FundHistories", ThisKey = "FundID", OtherKey = "FundID")]
		public EntitySet<FundHistory> FundHistories
		{
			get
			{
				// While serializing, a set that was never loaded or assigned is returned as null
				// instead of the set itself.
				if (serializing && !_FundHistories.HasLoadedOrAssignedValues)
				{
					return null;
				}
				return _FundHistories;
			}
			set
			{
				_FundHistories.Assign(value);
			}
		}

		private void attach_FundHistories(FundHistory entity)
		{
			// Notifies that this fund is changing, then points the history row here through its
			// Fund setter. That setter finds this fund already stored when the call came from its
			// own Add.
			SendPropertyChanging();
			entity.Fund = this;
		}

		private void detach_FundHistories(FundHistory entity)
		{
			SendPropertyChanging();
			entity.Fund = null;
		}

		/// <summary>
		/// DeleteOnNull means a fund whose User is set to null is deleted on submit rather than
		/// kept without a user.
		/// </summary>
		[Association(Name = "User_Fund", Storage = "_User", ThisKey = "UserID", OtherKey = "UserID", IsForeignKey = true, DeleteRule = "CASCADE", DeleteOnNull = true)]
		public User User
		{
			get
			{
				return _User.Entity;
			}
			set
			{
				User entity = _User.Entity;
				// The body runs when the target differs, or on any assignment while the reference
				// is still unloaded, so a first User = null still sets UserID to 0.
				if ((object)entity != value || !_User.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					if (entity != null)
					{
						// The old link is cleared first, so the reference already reads null while
						// the old user's Funds set is updated.
						_User.Entity = null;
						entity.Funds.Remove(this);
					}
					_User.Entity = value;
					if (value != null)
					{
						value.Funds.Add(this);
						// The field is written directly, because the UserID setter would throw now
						// that a User is assigned.
						_UserID = value.UserID;
					}
					else
					{
						_UserID = 0;
					}
					SendPropertyChanged("User");
				}
			}
		}

		/// <summary>
		/// Sets the flag so FundHistories hides an unloaded set for the length of serialization.
		/// </summary>
		[OnSerializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnSerializing(StreamingContext context)
		{
			serializing = true;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[OnSerialized]
		public void OnSerialized(StreamingContext context)
		{
			serializing = false;
		}

		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// The serializer does not run the constructor, so the link fields are rebuilt here
			// before members are filled in.
			Initialize();
		}

		static Fund()
		{
			emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
		}
	}
}
