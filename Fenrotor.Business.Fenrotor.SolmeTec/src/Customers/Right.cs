/*
 * Maps one row of dbo.SolmeTec_Right: a single code that belongs to a right definition and a
 * product variant and can later be tied to an order line and a user. Besides its plain columns, it
 * holds four LINQ to SQL EntityRef references, each paired with a foreign key column. The key
 * setters refuse a change once their reference has been loaded or assigned. The reference setters
 * store the entity and copy its key straight into the column field. So once a reference has been
 * touched, a relation must be changed through the reference property, not the ID.
 * GetBaseSalesOrder walks from the order line to its order.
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
	/// One code of a right definition, unassigned until an order line of its product variant takes it.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_Right")]
	[DataContract]
	[Serializable]
	public partial class Right : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance for all PropertyChanging calls, so handlers always receive an empty
		/// property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _RightID;
		private int _PortalID;
		private int _RightDefinitionID;
		private int _ProductVariantID;
		private int? _AssignedUserID;
		private int? _SalesOrderDetailID;
		private string _Code;
		private DateTime? _IssueDate;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// The EntityRef fields are not binary-serialized, so a deserialized Right keeps its key
		/// values but no related entities.
		/// </summary>
		[NonSerialized]
		private EntityRef<RightDefinition> _RightDefinition;
		[NonSerialized]
		private EntityRef<ProductVariant> _ProductVariant;
		[NonSerialized]
		private EntityRef<SalesOrderDetail> _SalesOrderDetail;
		[NonSerialized]
		private EntityRef<User> _AssignedUser;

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

		public Right()
		{
			Initialize();
		}

		/// <summary>
		/// Resets all four references to empty EntityRefs, neither loaded nor assigned;
		/// OnDeserializing depends on this because the references are not serialized.
		/// </summary>
		private void Initialize()
		{
			_RightDefinition = default(EntityRef<RightDefinition>);
			_ProductVariant = default(EntityRef<ProductVariant>);
			_SalesOrderDetail = default(EntityRef<SalesOrderDetail>);
			_AssignedUser = default(EntityRef<User>);
		}

		[Column(Storage = "_RightID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int RightID
		{
			get
			{
				return _RightID;
			}
			set
			{
				if (_RightID != value)
				{
					SendPropertyChanging();
					_RightID = value;
					SendPropertyChanged("RightID");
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

		[Column(Storage = "_RightDefinitionID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int RightDefinitionID
		{
			get
			{
				return _RightDefinitionID;
			}
			set
			{
				if (_RightDefinitionID != value)
				{
					// Once RightDefinition has been loaded or assigned, a new key would disagree
					// with the entity, so LINQ to SQL's
					// ForeignKeyReferenceAlreadyHasValueException is thrown; assign
					// RightDefinition instead.
					if (_RightDefinition.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_RightDefinitionID = value;
					SendPropertyChanged("RightDefinitionID");
				}
			}
		}

		[Column(Storage = "_ProductVariantID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 4)]
		public int ProductVariantID
		{
			get
			{
				return _ProductVariantID;
			}
			set
			{
				if (_ProductVariantID != value)
				{
					// The same guard: after ProductVariant is loaded or set, change the relation
					// through ProductVariant.
					if (_ProductVariant.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_ProductVariantID = value;
					SendPropertyChanged("ProductVariantID");
				}
			}
		}

		[Column(Storage = "_AssignedUserID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? AssignedUserID
		{
			get
			{
				return _AssignedUserID;
			}
			set
			{
				// Nullable key (Int column without NOT NULL); the same loaded-reference guard
				// applies as for the other keys.
				if (!object.Equals(_AssignedUserID, value))
				{
					if (_AssignedUser.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_AssignedUserID = value;
					SendPropertyChanged("AssignedUserID");
				}
			}
		}

		[Column(Storage = "_SalesOrderDetailID", DbType = "Int")]
		[DataMember(Order = 6)]
		public int? SalesOrderDetailID
		{
			get
			{
				return _SalesOrderDetailID;
			}
			set
			{
				// Nullable like AssignedUserID; the guard throws once SalesOrderDetail has been
				// loaded or assigned.
				if (!object.Equals(_SalesOrderDetailID, value))
				{
					if (_SalesOrderDetail.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_SalesOrderDetailID = value;
					SendPropertyChanged("SalesOrderDetailID");
				}
			}
		}

		[Column(Storage = "_Code", DbType = "NVarChar(256)")]
		[DataMember(Order = 7)]
		public string Code
		{
			get
			{
				return _Code;
			}
			set
			{
				if (_Code != value)
				{
					SendPropertyChanging();
					_Code = value;
					SendPropertyChanged("Code");
				}
			}
		}

		[Column(Storage = "_IssueDate", DbType = "DateTime")]
		[DataMember(Order = 8)]
		public DateTime? IssueDate
		{
			get
			{
				return _IssueDate;
			}
			set
			{
				if (!object.Equals(_IssueDate, value))
				{
					SendPropertyChanging();
					_IssueDate = value;
					SendPropertyChanged("IssueDate");
				}
			}
		}

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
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
		[DataMember(Order = 10)]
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
		/// The concurrency token, checked on update and delete and reloaded after every insert and
		/// update; compared by reference in the setter.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 11)]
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

		[Association(Name = "RightDefinition_Right_RightDefinition", Storage = "_RightDefinition", ThisKey = "RightDefinitionID", OtherKey = "RightDefinitionID", IsForeignKey = true)]
		public RightDefinition RightDefinition
		{
			get
			{
				return _RightDefinition.Entity;
			}
			set
			{
				// Proceeds when the entity differs or the reference was never loaded or assigned.
				// Assigning null to an untouched reference therefore still marks it assigned and
				// clears the key.
				if ((object)_RightDefinition.Entity != value || !_RightDefinition.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_RightDefinition.Entity = value;
					// Writes the field directly, bypassing the RightDefinitionID setter and its
					// guard; null gives default(int), which is 0.
					_RightDefinitionID = value != null ? value.RightDefinitionID : default(int);
					// The event names the reference, not RightDefinitionID, although both values
					// changed.
					SendPropertyChanged("RightDefinition");
				}
			}
		}

		[Association(Name = "ProductVariant_Right_ProductVariant", Storage = "_ProductVariant", ThisKey = "ProductVariantID", OtherKey = "ProductVariantID", IsForeignKey = true)]
		public ProductVariant ProductVariant
		{
			get
			{
				return _ProductVariant.Entity;
			}
			set
			{
				if ((object)_ProductVariant.Entity != value || !_ProductVariant.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_ProductVariant.Entity = value;
					// As for RightDefinition: the key field is set directly, and null gives
					// ProductVariantID 0.
					_ProductVariantID = value != null ? value.ProductVariantID : default(int);
					SendPropertyChanged("ProductVariant");
				}
			}
		}

		[Association(Name = "SalesOrderDetail_Right_SalesOrderDetail", Storage = "_SalesOrderDetail", ThisKey = "SalesOrderDetailID", OtherKey = "SalesOrderDetailID", IsForeignKey = true)]
		public SalesOrderDetail SalesOrderDetail
		{
			get
			{
				return _SalesOrderDetail.Entity;
			}
			set
			{
				if ((object)_SalesOrderDetail.Entity != value || !_SalesOrderDetail.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_SalesOrderDetail.Entity = value;
					// The key is nullable here, so SalesOrderDetail = null leaves
					// SalesOrderDetailID null rather than 0.
					_SalesOrderDetailID = value != null ? value.SalesOrderDetailID : default(int?);
					SendPropertyChanged("SalesOrderDetail");
				}
			}
		}

		[Association(Name = "User_Right_AssignedUser", Storage = "_AssignedUser", ThisKey = "AssignedUserID", OtherKey = "UserID", IsForeignKey = true)]
		public User AssignedUser
		{
			get
			{
				return _AssignedUser.Entity;
			}
			set
			{
				if ((object)_AssignedUser.Entity != value || !_AssignedUser.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_AssignedUser.Entity = value;
					// Copies the user's UserID, the association's OtherKey, into AssignedUserID;
					// null clears it.
					_AssignedUserID = value != null ? value.UserID : default(int?);
					SendPropertyChanged("AssignedUser");
				}
			}
		}


		/// <summary>
		/// The order the right was sold with, null while it is unassigned.
		/// </summary>
		public SalesOrder GetBaseSalesOrder()
		{
			// Reading SalesOrderDetail goes through the EntityRef, which may load the line from
			// the DataContext the Right is attached to; an empty reference returns null.
			return SalesOrderDetail != null ? SalesOrderDetail.SalesOrder : null;
		}

		[OnDeserializing]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void OnDeserializing(StreamingContext context)
		{
			// Deserialization does not run the constructor, so the references are rebuilt here.
			Initialize();
		}
	}
}
