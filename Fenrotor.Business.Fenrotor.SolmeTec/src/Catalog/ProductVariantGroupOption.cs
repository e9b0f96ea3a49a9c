/*
 * Maps one row of the variant group option table, a single value within a variant group, for LINQ
 * to SQL loading, tracking and saving and for serialization. Plain setters skip equal values and
 * raise PropertyChanging before writing the field and PropertyChanged after. The link to the group
 * is held twice: as the integer foreign key column and as an EntityRef to the group object.
 * Assigning the object overwrites the key, and once the reference holds a value the key can no
 * longer be set directly. Events use lock-free handler lists, and equality and hashing key on the
 * generated option id.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductVariantGroupOption</c>: one value of a variant group.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductVariantGroupOption")]
	[KnownType(typeof(ProductVariantGroupOption))]
	[Serializable]
	public partial class ProductVariantGroupOption :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// A shared argument with an empty name means PropertyChanging never tells listeners which
		/// property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Binary serialization does not carry these fields, so a copy starts with no listeners.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductVariantGroupOptionID;
		private int _PortalID;
		private int _ProductVariantGroupID;
		private string _ProductVariantGroupOptionKey;
		private System.Xml.Linq.XElement _Name;
		private string _ColorCode;
		private string _ImageFile;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// This field is NonSerialized and Initialize resets it, so after deserialization the group
		/// link is empty while ProductVariantGroupID keeps its value.
		/// </summary>
		[NonSerialized] private EntityRef<ProductVariantGroup> _ProductVariantGroup;
		
		public ProductVariantGroupOption() {
			this.Initialize();
		}

		/// <summary>
		/// This is the database identity, read back after insert; it is 0 before the row is saved.
		/// </summary>
		[Column(Storage="_ProductVariantGroupOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductVariantGroupOptionID {
			get {
				return this._ProductVariantGroupOptionID;
			}
			
			set {
				if ((this._ProductVariantGroupOptionID != value)) {
					this.SendPropertyChanging();
					this._ProductVariantGroupOptionID = value;
					this.SendPropertyChanged("ProductVariantGroupOptionID");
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

		/// <summary>
		/// Foreign key to the owning group; the column is NOT NULL, so a stored row carries a group
		/// id.
		/// </summary>
		[Column(Storage="_ProductVariantGroupID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductVariantGroupID {
			get {
				return this._ProductVariantGroupID;
			}
			
			set {
				if ((this._ProductVariantGroupID != value)) {
					// Once the group object has been loaded or assigned, the key must change
					// through the ProductVariantGroup property; changing it here would leave the
					// key and the object disagreeing, so the setter throws instead. Setting the
					// current value again fails the outer check and does not throw.
					if (this._ProductVariantGroup.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductVariantGroupID = value;
					this.SendPropertyChanged("ProductVariantGroupID");
				}
			}
		}

		[Column(Storage="_ProductVariantGroupOptionKey", DbType="NVarChar(256)")]
		[DataMember(Order=4)]
		public string ProductVariantGroupOptionKey {
			get {
				return this._ProductVariantGroupOptionKey;
			}
			
			set {
				if ((this._ProductVariantGroupOptionKey != value)) {
					this.SendPropertyChanging();
					this._ProductVariantGroupOptionKey = value;
					this.SendPropertyChanged("ProductVariantGroupOptionKey");
				}
			}
		}

		/// <summary>
		/// Stored as XML, with UpdateCheck.Never leaving it out of concurrency comparisons; !=
		/// compares element references, not contents.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Nullable NVarChar(256); string != compares text, so re-assigning equal text raises no
		/// events.
		/// </summary>
		[Column(Storage="_ColorCode", DbType="NVarChar(256)")]
		[DataMember(Order=6)]
		public string ColorCode {
			get {
				return this._ColorCode;
			}
			
			set {
				if ((this._ColorCode != value)) {
					this.SendPropertyChanging();
					this._ColorCode = value;
					this.SendPropertyChanged("ColorCode");
				}
			}
		}

		[Column(Storage="_ImageFile", DbType="NVarChar(256)")]
		[DataMember(Order=7)]
		public string ImageFile {
			get {
				return this._ImageFile;
			}
			
			set {
				if ((this._ImageFile != value)) {
					this.SendPropertyChanging();
					this._ImageFile = value;
					this.SendPropertyChanged("ImageFile");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=8)]
		public int DisplayOrder {
			get {
				return this._DisplayOrder;
			}
			
			set {
				if ((this._DisplayOrder != value)) {
					this.SendPropertyChanging();
					this._DisplayOrder = value;
					this.SendPropertyChanged("DisplayOrder");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=9)]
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
		[DataMember(Order=10)]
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
		/// The database generates this version stamp and re-reads it after each insert and update;
		/// LINQ to SQL compares it when saving to detect a concurrent change.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=11)]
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
		/// ThisKey and OtherKey tie this row's ProductVariantGroupID to the group's primary key;
		/// IsForeignKey marks this side as the one holding the key.
		/// </summary>
		[Association(Name="ProductVariantGroup_SolmeTec_ProductVariantGroupOption", Storage="_ProductVariantGroup", ThisKey="ProductVariantGroupID", OtherKey="ProductVariantGroupID", IsForeignKey=true)]
		public ProductVariantGroup ProductVariantGroup {
			get {
				return this._ProductVariantGroup.Entity;
			}
			
			set {
				ProductVariantGroup previousValue = this._ProductVariantGroup.Entity;
				// The body runs when a different group is given or when the reference has never
				// been loaded or assigned. So even assigning null to a fresh row sets
				// HasLoadedOrAssignedValue, and from then on direct key edits are blocked.
				if (((previousValue != value) || (this._ProductVariantGroup.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					// Nothing on the group object is updated here; the link is kept only on this
					// side.
					this._ProductVariantGroup.Entity = value;
					if ((value != null)) {
						// The key is copied at assignment time: a group with id 5 gives 5, an
						// unsaved group gives 0. The key goes straight into the field, so only a
						// "ProductVariantGroup" change is reported, not "ProductVariantGroupID".
						this._ProductVariantGroupID = value.ProductVariantGroupID;
					}
					else {
						this._ProductVariantGroupID = default(int);
					}
					this.SendPropertyChanged("ProductVariantGroup");
				}
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Compare-and-swap retry: the combined list is stored only if no other thread
					// replaced the field since it was read; otherwise the loop starts again from
					// the newer list.
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Removal uses the same retry loop; a handler that is not in the list leaves
					// the list as it was.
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
			// This is raised before any field write, including the key copy in the association
			// setter, so a listener sees the old state.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// The argument carries the name the setter passed, for example
				// "ProductVariantGroup" after a group is assigned.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Initialize() {
			// default(EntityRef) holds no entity and reports no loaded or assigned value, which
			// lets ProductVariantGroupID be set freely on a new or deserialized row.
			this._ProductVariantGroup = default(EntityRef<ProductVariantGroup>);
		}

		///<summary>
		///Enables serialization of a <c>ProductVariantGroupOption</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization skips the constructor, so this call resets the NonSerialized group
			// link before the fields are filled in.
			Initialize();
		}

		/// <summary>
		/// This field is not serialized, so a copy computes its own hash on first use.
		/// </summary>
		[NonSerialized] private int? hashCode;

		///<summary>
		///Rows are equal by their id (the product pages count and list them with <c>Distinct()</c>); one not yet saved (id 0) only to itself.
		///</summary>
		public override bool Equals(object obj) {
			var other = obj as ProductVariantGroupOption;
			// Example: options with id 9 from two separate loads are equal; two unsaved options
			// (id 0) differ unless they are one object.
			return ReferenceEquals(this, other) || (other != null && this.ProductVariantGroupOptionID != 0 && this.ProductVariantGroupOptionID == other.ProductVariantGroupOptionID);
		}

		///<summary>
		///Kept from its first use, so an entity the change tracker holds keeps its hash when saving gives it its id.
		///</summary>
		public override int GetHashCode() {
			if (this.hashCode == null)
				this.hashCode = this.ProductVariantGroupOptionID != 0 ? this.ProductVariantGroupOptionID : base.GetHashCode();
			return this.hashCode.Value;
		}
	}
}
