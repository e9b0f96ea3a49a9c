/*
 * Maps one row linking a product variant to the group option it takes, for LINQ to SQL and
 * serialization. The row holds two foreign keys, each paired with an EntityRef. The variant link
 * is two-way and moves this row between the ProductVariantOptions collections of the old and new
 * variant, while the group option link only copies the key. Plain setters skip equal values and
 * raise PropertyChanging before writing and PropertyChanged after; a key cannot be set directly
 * once its reference is loaded or assigned. Handler lists are swapped by compare-and-swap, so
 * subscribers can be added from any thread.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductVariantOption</c>: the option a variant takes in one variant group.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductVariantOption")]
	[KnownType(typeof(ProductVariantOption))]
	[Serializable]
	public partial class ProductVariantOption :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductVariantOptionID;
		private int _ProductVariantID;
		private int _ProductVariantGroupOptionID;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Both references are NonSerialized and Initialize resets them, so a deserialized row
		/// keeps its two key values but no loaded objects.
		/// </summary>
		[NonSerialized] private EntityRef<ProductVariant> _ProductVariant;
		[NonSerialized] private EntityRef<ProductVariantGroupOption> _ProductVariantGroupOption;
		
		public ProductVariantOption() {
			this.Initialize();
		}

		/// <summary>
		/// Identity key; it is 0 until an insert reads the generated value back.
		/// </summary>
		[Column(Storage="_ProductVariantOptionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductVariantOptionID {
			get {
				return this._ProductVariantOptionID;
			}
			
			set {
				if ((this._ProductVariantOptionID != value)) {
					this.SendPropertyChanging();
					this._ProductVariantOptionID = value;
					this.SendPropertyChanged("ProductVariantOptionID");
				}
			}
		}

		[Column(Storage="_ProductVariantID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=2)]
		public int ProductVariantID {
			get {
				return this._ProductVariantID;
			}
			
			set {
				if ((this._ProductVariantID != value)) {
					// This throws once the variant object is loaded or assigned; change the
					// ProductVariant property instead, so the key and the collection membership
					// move together.
					if (this._ProductVariant.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductVariantID = value;
					this.SendPropertyChanged("ProductVariantID");
				}
			}
		}

		[Column(Storage="_ProductVariantGroupOptionID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductVariantGroupOptionID {
			get {
				return this._ProductVariantGroupOptionID;
			}
			
			set {
				if ((this._ProductVariantGroupOptionID != value)) {
					// The same guard applies to the group option: once its reference holds a
					// value, only the ProductVariantGroupOption property may change the key.
					if (this._ProductVariantGroupOption.HasLoadedOrAssignedValue) {
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ProductVariantGroupOptionID = value;
					this.SendPropertyChanged("ProductVariantGroupOptionID");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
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
		[DataMember(Order=5)]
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
		/// The database generates this version stamp, re-reads it after each insert and update, and
		/// compares it on save to catch concurrent edits.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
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

		[Association(Name="ProductVariant_SolmeTec_ProductVariantOption", Storage="_ProductVariant", ThisKey="ProductVariantID", OtherKey="ProductVariantID", IsForeignKey=true)]
		public ProductVariant ProductVariant {
			get {
				return this._ProductVariant.Entity;
			}
			
			set {
				ProductVariant previousValue = this._ProductVariant.Entity;
				// The body runs for a different variant, or on the first assignment even of the
				// same value or null, which marks the reference as assigned.
				if (((previousValue != value) || (this._ProductVariant.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					if ((previousValue != null)) {
						// The reference is cleared before Remove. If removal calls back into this
						// setter with null, the call finds previousValue null and
						// HasLoadedOrAssignedValue true and does nothing, instead of recursing.
						this._ProductVariant.Entity = null;
						previousValue.ProductVariantOptions.Remove(this);
					}
					this._ProductVariant.Entity = value;
					if ((value != null)) {
						// The add happens after the reference is set, so a callback from the
						// collection that assigns this same variant finds it already in place and
						// does nothing.
						value.ProductVariantOptions.Add(this);
						// Example: moving from variant 3 to variant 8 removes the row from 3's
						// collection, adds it to 8's and sets ProductVariantID to 8; an unsaved
						// variant gives 0.
						this._ProductVariantID = value.ProductVariantID;
					}
					else {
						this._ProductVariantID = default(int);
					}
					// Only "ProductVariant" is reported; the key field was written directly, so no
					// "ProductVariantID" event is raised.
					this.SendPropertyChanged("ProductVariant");
				}
			}
		}

		[Association(Name="ProductVariantGroupOption_SolmeTec_ProductVariantOption", Storage="_ProductVariantGroupOption", ThisKey="ProductVariantGroupOptionID", OtherKey="ProductVariantGroupOptionID", IsForeignKey=true)]
		public ProductVariantGroupOption ProductVariantGroupOption {
			get {
				return this._ProductVariantGroupOption.Entity;
			}
			
			set {
				ProductVariantGroupOption previousValue = this._ProductVariantGroupOption.Entity;
				if (((previousValue != value) || (this._ProductVariantGroupOption.HasLoadedOrAssignedValue == false))) {
					this.SendPropertyChanging();
					// Unlike the variant link, this one updates no collection on the group option;
					// the link is held only here.
					this._ProductVariantGroupOption.Entity = value;
					if ((value != null)) {
						// This copies the group option's id as it is at this moment, 0 if that
						// option is not yet saved.
						this._ProductVariantGroupOptionID = value.ProductVariantGroupOptionID;
					}
					else {
						this._ProductVariantGroupOptionID = default(int);
					}
					this.SendPropertyChanged("ProductVariantGroupOption");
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
					// The loop retries until the swap succeeds against the value it read: a
					// concurrent add or remove makes CompareExchange return the newer list, which
					// the next pass builds on.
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
					// Removal uses the same loop; a handler that is not in the list leaves it
					// unchanged.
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
			// This is called before fields are written, so a listener can still read every old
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
				// Each call gets a fresh argument naming the property, for example
				// "ProductVariantGroupOption".
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Initialize() {
			// Empty references let both key properties be set directly until an object is assigned
			// or loaded.
			this._ProductVariant = default(EntityRef<ProductVariant>);
			this._ProductVariantGroupOption = default(EntityRef<ProductVariantGroupOption>);
		}

		///<summary>
		///Enables serialization of a <c>ProductVariantOption</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserializers skip the constructor, so this is where the two references are reset
			// for a copy.
			Initialize();
		}
	}
}
