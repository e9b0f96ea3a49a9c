/*
 * Maps one row of dbo.SolmeTec_Warehouse, a location with an optional seller, XML name and
 * description, address and contact strings and a soft-delete flag, for LINQ to SQL and
 * serialization. Beyond scalar columns it owns an EntitySet of ProductInventory rows joined on
 * WarehouseID. Initialize builds that set with attach and detach callbacks, so adding or removing
 * an inventory row also sets or clears that row's Warehouse reference. Setters follow the
 * changing, store, changed pattern that the DataContext tracker depends on, and the database
 * supplies the identity key and the rowversion used for conflict checks.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Warehouse</c>.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Warehouse")]
	[KnownType(typeof(Warehouse))]
	[Serializable]
	public partial class Warehouse :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Shared across all instances because PropertyChanging only signals that the entity is
		/// about to change, and the property name is not needed.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Excluded from serialization so handlers, such as a DataContext's tracker, are not
		/// carried along with the data.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _WarehouseID;
		private int _PortalID;
		/// <summary>
		/// Nullable: a warehouse may have no seller, stored as NULL.
		/// </summary>
		private Nullable<int> _SellerID;
		private string _WarehouseKey;
		private System.Xml.Linq.XElement _Name;
		private System.Xml.Linq.XElement _Description;
		private string _Street;
		private string _City;
		private string _SubdivisionCode;
		private string _PostalCode;
		private string _CountryCode;
		private string _Email;
		private string _Phone;
		/// <summary>
		/// Deleted is an ordinary bit column: setting it marks the row as deleted, but the row
		/// stays in the table until it is removed through the DataContext.
		/// </summary>
		private bool _Deleted;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Marked NonSerialized and given no DataMember, so related inventory rows never travel
		/// with a serialized warehouse; after deserialization Initialize supplies an empty set.
		/// </summary>
		[NonSerialized] private EntitySet<ProductInventory> _ProductInventories;
		
		public Warehouse() {
			this.Initialize();
		}

		/// <summary>
		/// The identity value is assigned by the database on insert and copied back by
		/// AutoSync.OnInsert; it is also the key the ProductInventories association joins on.
		/// </summary>
		[Column(Storage="_WarehouseID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int WarehouseID {
			get {
				return this._WarehouseID;
			}
			
			set {
				// Unchanged values return early, leaving the entity clean and raising no events.
				if ((this._WarehouseID != value)) {
					this.SendPropertyChanging();
					this._WarehouseID = value;
					this.SendPropertyChanged("WarehouseID");
				}
			}
		}

		[Column(Storage="_PortalID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=2)]
		public int PortalID {
			get {
				return this._PortalID;
			}
			
			set {
				if ((this._PortalID != value)) {
					this.SendPropertyChanging();
					this._PortalID = value;
					this.SendPropertyChanged("PortalID");
				}
			}
		}

		[Column(Storage="_SellerID", DbType="Int")]
		[DataMember(Order=3)]
		public Nullable<int> SellerID {
			get {
				return this._SellerID;
			}
			
			set {
				if ((this._SellerID != value)) {
					this.SendPropertyChanging();
					this._SellerID = value;
					this.SendPropertyChanged("SellerID");
				}
			}
		}

		[Column(Storage="_WarehouseKey", DbType="NVarChar(256)")]
		[DataMember(Order=4)]
		public string WarehouseKey {
			get {
				return this._WarehouseKey;
			}
			
			set {
				if ((this._WarehouseKey != value)) {
					this.SendPropertyChanging();
					this._WarehouseKey = value;
					this.SendPropertyChanged("WarehouseKey");
				}
			}
		}

		/// <summary>
		/// Name and Description map to xml columns and are kept out of conflict checks, because SQL
		/// Server cannot compare xml values.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// Compared by reference, so only assigning a different XElement instance raises
				// events.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Description", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public System.Xml.Linq.XElement Description {
			get {
				return this._Description;
			}
			
			set {
				if ((this._Description != value)) {
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// Address and contact strings all map to NVarChar(256) and may be null; length is enforced
		/// by the database when the row is saved, not here.
		/// </summary>
		[Column(Storage="_Street", DbType="NVarChar(256)")]
		[DataMember(Order=7)]
		public string Street {
			get {
				return this._Street;
			}
			
			set {
				if ((this._Street != value)) {
					this.SendPropertyChanging();
					this._Street = value;
					this.SendPropertyChanged("Street");
				}
			}
		}

		[Column(Storage="_City", DbType="NVarChar(256)")]
		[DataMember(Order=8)]
		public string City {
			get {
				return this._City;
			}
			
			set {
				if ((this._City != value)) {
					this.SendPropertyChanging();
					this._City = value;
					this.SendPropertyChanged("City");
				}
			}
		}

		[Column(Storage="_SubdivisionCode", DbType="NVarChar(256)")]
		[DataMember(Order=9)]
		public string SubdivisionCode {
			get {
				return this._SubdivisionCode;
			}
			
			set {
				if ((this._SubdivisionCode != value)) {
					this.SendPropertyChanging();
					this._SubdivisionCode = value;
					this.SendPropertyChanged("SubdivisionCode");
				}
			}
		}

		[Column(Storage="_PostalCode", DbType="NVarChar(256)")]
		[DataMember(Order=10)]
		public string PostalCode {
			get {
				return this._PostalCode;
			}
			
			set {
				if ((this._PostalCode != value)) {
					this.SendPropertyChanging();
					this._PostalCode = value;
					this.SendPropertyChanged("PostalCode");
				}
			}
		}

		[Column(Storage="_CountryCode", DbType="NVarChar(256)")]
		[DataMember(Order=11)]
		public string CountryCode {
			get {
				return this._CountryCode;
			}
			
			set {
				if ((this._CountryCode != value)) {
					this.SendPropertyChanging();
					this._CountryCode = value;
					this.SendPropertyChanged("CountryCode");
				}
			}
		}

		[Column(Storage="_Email", DbType="NVarChar(256)")]
		[DataMember(Order=12)]
		public string Email {
			get {
				return this._Email;
			}
			
			set {
				if ((this._Email != value)) {
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}

		[Column(Storage="_Phone", DbType="NVarChar(256)")]
		[DataMember(Order=13)]
		public string Phone {
			get {
				return this._Phone;
			}
			
			set {
				if ((this._Phone != value)) {
					this.SendPropertyChanging();
					this._Phone = value;
					this.SendPropertyChanged("Phone");
				}
			}
		}

		[Column(Storage="_Deleted", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=14)]
		public bool Deleted {
			get {
				return this._Deleted;
			}
			
			set {
				if ((this._Deleted != value)) {
					this.SendPropertyChanging();
					this._Deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=15)]
		public System.DateTime CreateDate {
			get {
				return this._CreateDate;
			}
			
			set {
				if ((this._CreateDate != value)) {
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=16)]
		public System.DateTime UpdateDate {
			get {
				return this._UpdateDate;
			}
			
			set {
				if ((this._UpdateDate != value)) {
					this.SendPropertyChanging();
					this._UpdateDate = value;
					this.SendPropertyChanged("UpdateDate");
				}
			}
		}

		/// <summary>
		/// The rowversion is included in update and delete statements for concurrency and reloaded
		/// after every insert and update; a mismatch causes a change conflict on SubmitChanges.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=17)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// One-to-many link: ProductInventory rows whose WarehouseID equals this warehouse's
		/// WarehouseID. The set is used in place of the field, so it is never replaced.
		/// </summary>
		[Association(Name="Warehouse_SolmeTec_ProductInventory", Storage="_ProductInventories", ThisKey="WarehouseID", OtherKey="WarehouseID")]
		public EntitySet<ProductInventory> ProductInventories {
			get {
				return this._ProductInventories;
			}
			
			set {
				// Assign replaces the set's contents rather than the set itself, so the attach and
				// detach callbacks still run for each added or removed item.
				this._ProductInventories.Assign(value);
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// Swaps the combined delegate in with CompareExchange and loops until no other thread
			// has changed the field between the read and the write.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// If the returned delegate is not oldEvent, another thread changed the field
					// first, and the combine is retried from that newer value.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}
		
		///<summary>
		///Occurs when a property value has changed.
		///</summary>
		public event PropertyChangedEventHandler PropertyChanged {
			add {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangedEventHandler oldEvent;
				PropertyChangedEventHandler newEvent = this.PropertyChangedEvent;
				do {
					oldEvent = newEvent;
					PropertyChangedEventHandler dstEvent = (PropertyChangedEventHandler)Delegate.Remove(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangedEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanging</c> event for the object.
		///</summary>
		public virtual void SendPropertyChanging() {
			// A null check covers instances with no subscribers, which includes every freshly
			// deserialized warehouse.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// A new args object names the changed property for each notification.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called by the EntitySet when an inventory row is added. Raising PropertyChanging first
		/// lets the tracker note this warehouse before the related row is changed.
		/// </summary>
		private void attach_ProductInventories(ProductInventory entity) {
			this.SendPropertyChanging();
			// Points the added row back at this warehouse, so both sides of the association agree.
			entity.Warehouse = this;
		}

		/// <summary>
		/// Called by the EntitySet when an inventory row is removed from the set.
		/// </summary>
		private void detach_ProductInventories(ProductInventory entity) {
			this.SendPropertyChanging();
			// Clears the row's back-reference, keeping the association consistent from the
			// inventory side.
			entity.Warehouse = null;
		}

		/// <summary>
		/// The EntitySet must exist before any property access, because the ProductInventories
		/// getter and setter use the field without a null check; this is why both the constructor
		/// and OnDeserializing call Initialize.
		/// </summary>
		private void Initialize() {
			this._ProductInventories = new EntitySet<ProductInventory>(new Action<ProductInventory>(this.attach_ProductInventories), new Action<ProductInventory>(this.detach_ProductInventories));
		}

		///<summary>
		///Enables serialization of a <c>Warehouse</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization skips the constructor, so without this call _ProductInventories
			// would be null and ProductInventories.Assign would throw.
			Initialize();
		}
	}
}
