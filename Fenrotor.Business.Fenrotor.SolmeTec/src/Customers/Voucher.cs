/*
 * Maps a gift voucher row to a LINQ to SQL entity linked to its VoucherDefinition and, optionally,
 * to a SalesOrderDetail. Each link is a pair kept in step: a foreign-key id and an EntityRef.
 * Assigning the reference writes the id, and once the reference is loaded or assigned, the id
 * setter throws rather than let the two diverge. InitialAmount and Amount are stored separately,
 * both to four decimal places. A rowversion column guards updates against concurrent writers.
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
	/// A gift voucher: an encrypted code worth an amount that pays orders until it is used up.
	/// </summary>
	[Table(Name = "dbo.SolmeTec_Voucher")]
	[DataContract]
	[Serializable]
	public partial class Voucher : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		private int _VoucherID;
		private int _PortalID;
		private int _VoucherDefinitionID;
		private int? _AssignedUserID;
		private int? _SalesOrderDetailID;
		private string _Code;
		private decimal _InitialAmount;
		private decimal _Amount;
		private int _Status;
		private DateTime _IssueDate;
		private bool _Deleted;
		private string _AdminNotes;
		private DateTime _CreateDate;
		private DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// EntityRef is a struct marked NonSerialized, so binary serialization drops it; the
		/// reference must be loaded or assigned again after deserialization.
		/// </summary>
		[NonSerialized]
		private EntityRef<VoucherDefinition> _VoucherDefinition;
		[NonSerialized]
		private EntityRef<SalesOrderDetail> _SalesOrderDetail;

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

		public Voucher()
		{
			Initialize();
		}

		/// <summary>
		/// Resets both references to empty EntityRefs with no loaded or assigned value, which is
		/// the state the id setters check.
		/// </summary>
		private void Initialize()
		{
			_VoucherDefinition = default(EntityRef<VoucherDefinition>);
			_SalesOrderDetail = default(EntityRef<SalesOrderDetail>);
		}

		[Column(Storage = "_VoucherID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 1)]
		public int VoucherID
		{
			get
			{
				return _VoucherID;
			}
			set
			{
				if (_VoucherID != value)
				{
					SendPropertyChanging();
					_VoucherID = value;
					SendPropertyChanged("VoucherID");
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

		[Column(Storage = "_VoucherDefinitionID", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 3)]
		public int VoucherDefinitionID
		{
			get
			{
				return _VoucherDefinitionID;
			}
			set
			{
				if (_VoucherDefinitionID != value)
				{
					// Guard for the id/reference pair: once VoucherDefinition holds an entity, the
					// id can change only through that property. For example, setting
					// VoucherDefinitionID to 7 after loading definition 3 throws
					// ForeignKeyReferenceAlreadyHasValueException.
					if (_VoucherDefinition.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					SendPropertyChanging();
					_VoucherDefinitionID = value;
					SendPropertyChanged("VoucherDefinitionID");
				}
			}
		}

		[Column(Storage = "_AssignedUserID", DbType = "Int")]
		[DataMember(Order = 4)]
		public int? AssignedUserID
		{
			get
			{
				return _AssignedUserID;
			}
			set
			{
				// object.Equals treats two nulls as equal, so setting null on an unassigned
				// voucher raises no notification; setting 5 when the value is already 5 raises
				// none either.
				if (!object.Equals(_AssignedUserID, value))
				{
					SendPropertyChanging();
					_AssignedUserID = value;
					SendPropertyChanged("AssignedUserID");
				}
			}
		}

		[Column(Storage = "_SalesOrderDetailID", DbType = "Int")]
		[DataMember(Order = 5)]
		public int? SalesOrderDetailID
		{
			get
			{
				return _SalesOrderDetailID;
			}
			set
			{
				if (!object.Equals(_SalesOrderDetailID, value))
				{
					// Same guard as VoucherDefinitionID: after SalesOrderDetail has been loaded or
					// assigned, change the link through that property instead.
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
		[DataMember(Order = 6)]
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

		/// <summary>
		/// Not database-generated and NOT NULL; a new voucher that is never given a value is
		/// inserted with 0.
		/// </summary>
		[Column(Storage = "_InitialAmount", DbType = "Decimal(19,4) NOT NULL", CanBeNull = false)]
		[DataMember(Order = 7)]
		public decimal InitialAmount
		{
			get
			{
				return _InitialAmount;
			}
			set
			{
				if (_InitialAmount != value)
				{
					SendPropertyChanging();
					_InitialAmount = value;
					SendPropertyChanged("InitialAmount");
				}
			}
		}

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

		/// <summary>
		/// Plain int column; this class gives its values no names and accepts any int.
		/// </summary>
		[Column(Storage = "_Status", DbType = "Int NOT NULL", CanBeNull = false)]
		[DataMember(Order = 9)]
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

		/// <summary>
		/// IssueDate, like CreateDate and UpdateDate, must be set before insert; DateTime.MinValue
		/// is below the SQL datetime range, and the insert fails.
		/// </summary>
		[Column(Storage = "_IssueDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 10)]
		public DateTime IssueDate
		{
			get
			{
				return _IssueDate;
			}
			set
			{
				if (_IssueDate != value)
				{
					SendPropertyChanging();
					_IssueDate = value;
					SendPropertyChanged("IssueDate");
				}
			}
		}

		[Column(Storage = "_Deleted", DbType = "Bit NOT NULL", CanBeNull = false)]
		[DataMember(Order = 11)]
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
		/// Holds up to 4000 characters, unlike the 256 of Code.
		/// </summary>
		[Column(Storage = "_AdminNotes", DbType = "NVarChar(4000)")]
		[DataMember(Order = 12)]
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

		[Column(Storage = "_CreateDate", DbType = "DateTime NOT NULL", CanBeNull = false)]
		[DataMember(Order = 13)]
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
		[DataMember(Order = 14)]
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
		/// Concurrency token: LINQ to SQL includes the value read with the voucher when updating,
		/// so two sessions cannot both overwrite Amount from the same read; the second
		/// SubmitChanges raises a change conflict. AutoSync.Always refreshes the value after every
		/// write.
		/// </summary>
		[Column(Storage = "_RowVersion", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", IsDbGenerated = true, IsVersion = true, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		[DataMember(Order = 15)]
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

		[Association(Name = "VoucherDefinition_Voucher_VoucherDefinition", Storage = "_VoucherDefinition", ThisKey = "VoucherDefinitionID", OtherKey = "VoucherDefinitionID", IsForeignKey = true)]
		public VoucherDefinition VoucherDefinition
		{
			get
			{
				return _VoucherDefinition.Entity;
			}
			set
			{
				// Also runs when the same object is assigned to a reference never loaded or
				// assigned, so that assignment marks the reference as set and fixes the id.
				if ((object)_VoucherDefinition.Entity != value || !_VoucherDefinition.HasLoadedOrAssignedValue)
				{
					SendPropertyChanging();
					_VoucherDefinition.Entity = value;
					// Writes the field directly, skipping the id setter's guard; null sets
					// VoucherDefinitionID to 0, because that column cannot hold null.
					_VoucherDefinitionID = value != null ? value.VoucherDefinitionID : default(int);
					SendPropertyChanged("VoucherDefinition");
				}
			}
		}

		[Association(Name = "SalesOrderDetail_Voucher_SalesOrderDetail", Storage = "_SalesOrderDetail", ThisKey = "SalesOrderDetailID", OtherKey = "SalesOrderDetailID", IsForeignKey = true)]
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
					// Unlike VoucherDefinitionID, this id is nullable, so clearing the reference
					// stores null rather than 0.
					_SalesOrderDetailID = value != null ? value.SalesOrderDetailID : default(int?);
					SendPropertyChanged("SalesOrderDetail");
				}
			}
		}


		/// <summary>
		/// What the voucher pays once promotions are applied (set by VoucherController.CalculateVoucherPromotion; not stored).
		/// Null when it has not been calculated.
		/// </summary>
		public decimal? PromotionAmount { get; set; }

		/// <summary>
		/// Before the serializer fills fields, Initialize clears both EntityRefs so the id setters
		/// see them as unassigned.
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
