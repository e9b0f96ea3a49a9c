/*
 * Maps one row of dbo.SolmeTec_ProductAttribute for LINQ to SQL and for data contract
 * serialization, and reports every property change to listeners. Each setter compares the new
 * value with its backing field. Only when they differ does it raise PropertyChanging, store the
 * value and raise PropertyChanged with the property name. The two event backing fields are updated
 * lock-free through compare-and-exchange loops and are not serialized, so a deserialized copy
 * starts with no subscribers. Deserialization runs OnDeserializing, which calls the same
 * Initialize hook as the constructor.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductAttribute</c>: the value of an attribute on a product or one of its variants.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductAttribute")]
	[KnownType(typeof(ProductAttribute))]
	[Serializable]
	public partial class ProductAttribute :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Shared by every instance and every property, so the changing notification always carries
		/// an empty property name. A PropertyChanging listener learns only that this object is
		/// about to change, not which member. Reusing one instance avoids an allocation per set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Backing delegates for the two events. [NonSerialized] keeps subscribers out of binary
		/// serialization, so after deserialization both fields are null until something subscribes
		/// again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductAttributeID;
		private int _PortalID;
		private int _ProductAttributeDefinitionID;
		private Nullable<int> _ProductID;
		private Nullable<int> _ProductVariantID;
		private bool? _BooleanValue;
		private decimal? _DecimalValue;
		private int? _IntegerValue;
		private string _SelectionValue;
		/// <summary>
		/// Held as an XElement because the column is SQL xml; null means no value is stored.
		/// </summary>
		private System.Xml.Linq.XElement _StringValue;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		/// <summary>
		/// Initialize is also called from OnDeserializing, so any setup placed there runs for both
		/// new and deserialized objects.
		/// </summary>
		public ProductAttribute() {
			this.Initialize();
		}

		/// <summary>
		/// The database assigns the identity, and AutoSync.OnInsert copies it back into this
		/// property after an insert is submitted, so a new object reads 0 until then.
		/// UpdateCheck.Never keeps the key out of the concurrency check, which relies on RowVersion
		/// instead.
		/// </summary>
		[Column(Storage="_ProductAttributeID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductAttributeID {
			get {
				return this._ProductAttributeID;
			}
			
			set {
				// Every setter follows this pattern: nothing is raised when the value is
				// unchanged, and Changing fires before the field is written so a tracker can
				// record the old state first.
				if ((this._ProductAttributeID != value)) {
					this.SendPropertyChanging();
					this._ProductAttributeID = value;
					this.SendPropertyChanged("ProductAttributeID");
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

		[Column(Storage="_ProductAttributeDefinitionID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=3)]
		public int ProductAttributeDefinitionID {
			get {
				return this._ProductAttributeDefinitionID;
			}
			
			set {
				if ((this._ProductAttributeDefinitionID != value)) {
					this.SendPropertyChanging();
					this._ProductAttributeDefinitionID = value;
					this.SendPropertyChanged("ProductAttributeDefinitionID");
				}
			}
		}

		/// <summary>
		/// ProductID and ProductVariantID are both nullable, and
		/// ProductAttributeController.ValidateEntity accepts an attribute only when exactly one of
		/// them is set.
		/// </summary>
		[Column(Storage="_ProductID", DbType="Int")]
		[DataMember(Order=4)]
		public Nullable<int> ProductID {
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

		[Column(Storage="_ProductVariantID", DbType="Int")]
		[DataMember(Order=5)]
		public Nullable<int> ProductVariantID {
			get {
				return this._ProductVariantID;
			}
			
			set {
				if ((this._ProductVariantID != value)) {
					this.SendPropertyChanging();
					this._ProductVariantID = value;
					this.SendPropertyChanged("ProductVariantID");
				}
			}
		}

		/// <summary>
		/// Each value column is nullable. Of these, ProductAttributeController.ValidateEntity
		/// checks only SelectionValue, and only when the definition's type is Selection.
		/// </summary>
		[Column(Storage="_BooleanValue", DbType="Bit")]
		[DataMember(Order=6)]
		public bool? BooleanValue {
			get {
				return this._BooleanValue;
			}
			
			set {
				if ((this._BooleanValue != value)) {
					this.SendPropertyChanging();
					this._BooleanValue = value;
					this.SendPropertyChanged("BooleanValue");
				}
			}
		}

		/// <summary>
		/// Decimal(19,4) keeps four digits after the decimal point in the database.
		/// </summary>
		[Column(Storage="_DecimalValue", DbType="Decimal(19,4)")]
		[DataMember(Order=7)]
		public decimal? DecimalValue {
			get {
				return this._DecimalValue;
			}
			
			set {
				if ((this._DecimalValue != value)) {
					this.SendPropertyChanging();
					this._DecimalValue = value;
					this.SendPropertyChanged("DecimalValue");
				}
			}
		}

		[Column(Storage="_IntegerValue", DbType="Int")]
		[DataMember(Order=8)]
		public int? IntegerValue {
			get {
				return this._IntegerValue;
			}
			
			set {
				if ((this._IntegerValue != value)) {
					this.SendPropertyChanging();
					this._IntegerValue = value;
					this.SendPropertyChanged("IntegerValue");
				}
			}
		}

		/// <summary>
		/// Limited to 256 characters by the column. For a Selection definition, the value must
		/// equal the Text of one of that definition's selections.
		/// </summary>
		[Column(Storage="_SelectionValue", DbType="NVarChar(256)")]
		[DataMember(Order=9)]
		public string SelectionValue {
			get {
				return this._SelectionValue;
			}
			
			set {
				if ((this._SelectionValue != value)) {
					this.SendPropertyChanging();
					this._SelectionValue = value;
					this.SendPropertyChanged("SelectionValue");
				}
			}
		}

		/// <summary>
		/// UpdateCheck.Never leaves the xml column out of the update's WHERE clause. XElement is a
		/// reference type, so the != in the setter compares references, and assigning a new element
		/// with identical content still raises both events.
		/// </summary>
		[Column(Storage="_StringValue", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=10)]
		public System.Xml.Linq.XElement StringValue {
			get {
				return this._StringValue;
			}
			
			set {
				if ((this._StringValue != value)) {
					this.SendPropertyChanging();
					this._StringValue = value;
					this.SendPropertyChanged("StringValue");
				}
			}
		}

		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=11)]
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
		[DataMember(Order=12)]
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
		/// IsVersion makes LINQ to SQL use this rowversion for optimistic concurrency on update and
		/// delete, and AutoSync.Always reads the new server value back after every insert and
		/// update. The setter compares array references, not contents.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=13)]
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

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			add {
				PropertyChangingEventHandler oldEvent;
				// Lock-free subscribe: the combined delegate is built from a snapshot and
				// published only if the field still holds that snapshot. If another thread changed
				// it in between, CompareExchange returns the newer value and the loop retries with
				// it.
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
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
				do {
					oldEvent = newEvent;
					// Same retry loop as add. Delegate.Remove drops the last occurrence of the
					// handler and yields the unchanged list if the handler was never added.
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
					// Same compare-and-exchange loop as PropertyChanging's add, applied to the
					// PropertyChanged field.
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
			// Uses the shared empty-name args, so handlers never receive a property name here.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// A new args object per call carries the specific property name passed by the
				// setter.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Empty hook, called from both the constructor and OnDeserializing.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>ProductAttribute</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// DataContractSerializer does not run constructors, so for a deserialized object this
			// is where Initialize runs.
			Initialize();
		}
	}
}
