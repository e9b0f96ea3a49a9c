namespace Fenrotor.Business.Fenrotor.SybeVik {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	
	
	[global::System.Serializable]
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SybeVik_Configuration")]
	[global::System.Runtime.Serialization.KnownTypeAttribute(typeof(Configuration))]
	[global::System.Runtime.Serialization.DataContractAttribute()]
	public class Configuration : INotifyPropertyChanging, INotifyPropertyChanged
	{
		#region Attributes
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ConfigurationID;
		
		private int _PortalID;
		
		private System.DateTime _CreateDate;
		
		private System.DateTime _UpdateDate;
		
		private byte[] _RowVersion;
		
		private bool _ViewStateActive;
		
		private int _ViewStateStorageType;
		
		private int _ViewStateStorageDuration;
		
		private bool _ViewStateCompressionActive;
		
		private bool _PageTraceActive;
		
		private System.Nullable<int> _ViewStateMinSize;
		
		private System.Nullable<int> _ViewStateMaxSize;
		
		private System.Nullable<System.DateTime> _ViewStateStartTime;
		
		private System.Nullable<System.DateTime> _ViewStateStopTime;
		
		private string _ViewStateTabFilter;
		
		private string _ViewStateUrlFilter;

		#endregion
		
		public Configuration()
		{
			this.Initialize();
		}

		private void Initialize()
		{
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=1)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConfigurationID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int ConfigurationID
		{
			get
			{
				return this._ConfigurationID;
			}
			set
			{
				if ((this._ConfigurationID != value))
				{
					this.SendPropertyChanging();
					this._ConfigurationID = value;
					this.SendPropertyChanged("ConfigurationID");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=2)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PortalID", DbType="Int NOT NULL", CanBeNull=false)]
		public int PortalID
		{
			get
			{
				return this._PortalID;
			}
			set
			{
				if ((this._PortalID != value))
				{
					this.SendPropertyChanging();
					this._PortalID = value;
					this.SendPropertyChanged("PortalID");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=3)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		public System.DateTime CreateDate
		{
			get
			{
				return this._CreateDate;
			}
			set
			{
				if ((this._CreateDate != value))
				{
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=4)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		public System.DateTime UpdateDate
		{
			get
			{
				return this._UpdateDate;
			}
			set
			{
				if ((this._UpdateDate != value))
				{
					this.SendPropertyChanging();
					this._UpdateDate = value;
					this.SendPropertyChanged("UpdateDate");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=5)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public byte[] RowVersion
		{
			get
			{
				return this._RowVersion;
			}
			set
			{
				if ((this._RowVersion != value))
				{
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=14)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateActive", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool ViewStateActive
		{
			get
			{
				return this._ViewStateActive;
			}
			set
			{
				if ((this._ViewStateActive != value))
				{
					this.SendPropertyChanging();
					this._ViewStateActive = value;
					this.SendPropertyChanged("ViewStateActive");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=6)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateStorageType", DbType="Int NOT NULL", CanBeNull=false)]
		public int ViewStateStorageType
		{
			get
			{
				return this._ViewStateStorageType;
			}
			set
			{
				if ((this._ViewStateStorageType != value))
				{
					this.SendPropertyChanging();
					this._ViewStateStorageType = value;
					this.SendPropertyChanged("ViewStateStorageType");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=7)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateStorageDuration", DbType="Int NOT NULL", CanBeNull=false)]
		public int ViewStateStorageDuration
		{
			get
			{
				return this._ViewStateStorageDuration;
			}
			set
			{
				if ((this._ViewStateStorageDuration != value))
				{
					this.SendPropertyChanging();
					this._ViewStateStorageDuration = value;
					this.SendPropertyChanged("ViewStateStorageDuration");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=8)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateCompressionActive", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool ViewStateCompressionActive
		{
			get
			{
				return this._ViewStateCompressionActive;
			}
			set
			{
				if ((this._ViewStateCompressionActive != value))
				{
					this.SendPropertyChanging();
					this._ViewStateCompressionActive = value;
					this.SendPropertyChanged("ViewStateCompressionActive");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=9)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PageTraceActive", DbType="Bit NOT NULL", CanBeNull=false)]
		public bool PageTraceActive
		{
			get
			{
				return this._PageTraceActive;
			}
			set
			{
				if ((this._PageTraceActive != value))
				{
					this.SendPropertyChanging();
					this._PageTraceActive = value;
					this.SendPropertyChanged("PageTraceActive");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=10)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateMinSize", DbType="Int")]
		public System.Nullable<int> ViewStateMinSize
		{
			get
			{
				return this._ViewStateMinSize;
			}
			set
			{
				if ((this._ViewStateMinSize != value))
				{
					this.SendPropertyChanging();
					this._ViewStateMinSize = value;
					this.SendPropertyChanged("ViewStateMinSize");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=11)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateMaxSize", DbType="Int")]
		public System.Nullable<int> ViewStateMaxSize
		{
			get
			{
				return this._ViewStateMaxSize;
			}
			set
			{
				if ((this._ViewStateMaxSize != value))
				{
					this.SendPropertyChanging();
					this._ViewStateMaxSize = value;
					this.SendPropertyChanged("ViewStateMaxSize");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=12)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateStartTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> ViewStateStartTime
		{
			get
			{
				return this._ViewStateStartTime;
			}
			set
			{
				if ((this._ViewStateStartTime != value))
				{
					this.SendPropertyChanging();
					this._ViewStateStartTime = value;
					this.SendPropertyChanged("ViewStateStartTime");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=13)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateStopTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> ViewStateStopTime
		{
			get
			{
				return this._ViewStateStopTime;
			}
			set
			{
				if ((this._ViewStateStopTime != value))
				{
					this.SendPropertyChanging();
					this._ViewStateStopTime = value;
					this.SendPropertyChanged("ViewStateStopTime");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=15)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateTabFilter", DbType="VarChar(MAX)")]
		public string ViewStateTabFilter
		{
			get
			{
				return this._ViewStateTabFilter;
			}
			set
			{
				if ((this._ViewStateTabFilter != value))
				{
					this.SendPropertyChanging();
					this._ViewStateTabFilter = value;
					this.SendPropertyChanged("ViewStateTabFilter");
				}
			}
		}
		
		[global::System.Runtime.Serialization.DataMemberAttribute(Order=16)]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViewStateUrlFilter", DbType="VarChar(MAX)")]
		public string ViewStateUrlFilter
		{
			get
			{
				return this._ViewStateUrlFilter;
			}
			set
			{
				if ((this._ViewStateUrlFilter != value))
				{
					this.SendPropertyChanging();
					this._ViewStateUrlFilter = value;
					this.SendPropertyChanged("ViewStateUrlFilter");
				}
			}
		}
		
		[field: NonSerialized]
		public event PropertyChangingEventHandler PropertyChanging;
		
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		
		public virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		public virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		[global::System.Runtime.Serialization.OnDeserializingAttribute()]
		[global::System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public void OnDeserializing(global::System.Runtime.Serialization.StreamingContext context)
		{
			this.Initialize();
		}
	}
}
#pragma warning restore 1591
