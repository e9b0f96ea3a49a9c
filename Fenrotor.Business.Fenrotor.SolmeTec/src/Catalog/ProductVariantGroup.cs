/*
 * Maps one row of the variant group table to an object that LINQ to SQL can load, track and save,
 * and that data contract or binary serialization can copy. Every property setter follows one path:
 * it skips a value equal to the stored one, otherwise raises PropertyChanging, writes the field,
 * then raises PropertyChanged with the property's name. The two events keep their handlers in
 * delegate fields updated by a compare-and-swap loop, so handlers can be added from several
 * threads without a lock. Equality and hashing key on the database-generated id, and the hash is
 * frozen at first use.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductVariantGroup</c>: an option dimension of a product's variants (size, color...).
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductVariantGroup")]
	[KnownType(typeof(ProductVariantGroup))]
	[Serializable]
	public partial class ProductVariantGroup :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// call, so listeners learn that the row is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// The handler lists are NonSerialized, so a binary-deserialized copy starts with no
		/// listeners; only the add and remove accessors below write these fields.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductVariantGroupID;
		private int _PortalID;
		private int _ProductID;
		private string _ProductVariantGroupKey;
		private System.Xml.Linq.XElement _Name;
		private System.Xml.Linq.XElement _HelpText;
		private int _FieldType;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public ProductVariantGroup() {
			this.Initialize();
		}

		/// <summary>
		/// The database fills the identity column, and AutoSync.OnInsert reads the new value back
		/// into this property after an insert, so it stays 0 until the row is saved.
		/// </summary>
		[Column(Storage="_ProductVariantGroupID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductVariantGroupID {
			get {
				return this._ProductVariantGroupID;
			}
			
			set {
				// Because of this equality check, assigning the value already held raises no
				// events and marks nothing as changed.
				if ((this._ProductVariantGroupID != value)) {
					this.SendPropertyChanging();
					this._ProductVariantGroupID = value;
					this.SendPropertyChanged("ProductVariantGroupID");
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

		[Column(Storage="_ProductID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductID {
			get {
				return this._ProductID;
			}
			
			set {
				if ((this._ProductID != value)) {
					this.SendPropertyChanging();
					this._ProductID = value;
					this.SendPropertyChanged("ProductID");
				}
			}
		}

		[Column(Storage="_ProductVariantGroupKey", DbType="NVarChar(256)")]
		[DataMember(Order=4)]
		public string ProductVariantGroupKey {
			get {
				return this._ProductVariantGroupKey;
			}
			
			set {
				if ((this._ProductVariantGroupKey != value)) {
					this.SendPropertyChanging();
					this._ProductVariantGroupKey = value;
					this.SendPropertyChanged("ProductVariantGroupKey");
				}
			}
		}

		/// <summary>
		/// Name and HelpText hold XML; UpdateCheck.Never keeps them out of optimistic concurrency
		/// comparisons.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// XElement does not overload !=, so this compares references: assigning a new
				// element with identical content still raises both events.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_HelpText", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public System.Xml.Linq.XElement HelpText {
			get {
				return this._HelpText;
			}
			
			set {
				if ((this._HelpText != value)) {
					this.SendPropertyChanging();
					this._HelpText = value;
					this.SendPropertyChanged("HelpText");
				}
			}
		}

		[Column(Storage="_FieldType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=7)]
		public int FieldType {
			get {
				return this._FieldType;
			}
			
			set {
				if ((this._FieldType != value)) {
					this.SendPropertyChanging();
					this._FieldType = value;
					this.SendPropertyChanged("FieldType");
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
		/// The database generates rowversion, and AutoSync.Always refreshes it after every insert
		/// and update; IsVersion makes it the token LINQ to SQL compares when saving to detect a
		/// concurrent edit.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=11)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Arrays compare by reference here, so a new array holding the same bytes counts
				// as a change.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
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
				// Lock-free add: the loop reads the current list, builds a combined one, and swaps
				// it in only if the field still holds what was read; if another thread changed the
				// field meanwhile, CompareExchange returns that newer list and the loop retries
				// from it.
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				// Removal uses the same retry loop with Delegate.Remove; removing a handler that
				// was never added leaves the list unchanged.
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
			// Every setter calls this before it writes the field, so a listener still sees the old
			// value.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// Each call gets a new argument object carrying the name the setter passed, for
				// example "DisplayOrder".
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The method is empty; the constructor and OnDeserializing both call it, so any setup
		/// added here runs on both paths.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>ProductVariantGroup</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserializers do not run the constructor, so for a deserialized copy this hook is
			// where Initialize runs.
			Initialize();
		}

		/// <summary>
		/// Neither serializer carries this field, so a deserialized copy recomputes its hash on
		/// first use.
		/// </summary>
		[NonSerialized] private int? hashCode;

		///<summary>
		///Rows are equal by their id (the product pages count and list them with <c>Distinct()</c>); one not yet saved (id 0) only to itself.
		///</summary>
		public override bool Equals(object obj) {
			var other = obj as ProductVariantGroup;
			// Trace: two rows with id 7 are equal even as separate objects; two unsaved rows (id
			// 0) are equal only when they are the same object; null or another type gives false.
			return ReferenceEquals(this, other) || (other != null && this.ProductVariantGroupID != 0 && this.ProductVariantGroupID == other.ProductVariantGroupID);
		}

		///<summary>
		///Kept from its first use, so an entity the change tracker holds keeps its hash when saving gives it its id.
		///</summary>
		public override int GetHashCode() {
			// Example: on a row with id 12 the first call stores 12 and every later call returns
			// 12; on an unsaved row the first call stores the object's default hash, and that
			// value is kept after saving assigns an id.
			if (this.hashCode == null)
				this.hashCode = this.ProductVariantGroupID != 0 ? this.ProductVariantGroupID : base.GetHashCode();
			return this.hashCode.Value;
		}
	}
}
