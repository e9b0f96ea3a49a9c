/*
 * Maps one row of dbo.SolmeTec_ProductAttributeDefinitionSelection to a LINQ to SQL entity: one
 * choosable text value, with its display position, belonging to an attribute definition. Each
 * property wraps the backing field named in its Column Storage. Setters raise PropertyChanging and
 * then PropertyChanged only when the value actually changes, which lets LINQ to SQL notice
 * modifications. The event plumbing, serialization hooks, and database-generated identity and row
 * version behave exactly as in the attribute definition entity.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_ProductAttributeDefinitionSelection</c>: a value to choose for a selection attribute.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_ProductAttributeDefinitionSelection")]
	[KnownType(typeof(ProductAttributeDefinitionSelection))]
	[Serializable]
	public partial class ProductAttributeDefinitionSelection :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Shared by every property setter. PropertyChanging listeners are not told which property
		/// is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Excluded from binary serialization, so a deserialized copy has no subscribers.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductAttributeDefinitionSelectionID;
		/// <summary>
		/// Plain int link to the owning definition row. No association is mapped here, so the
		/// setter has no foreign-key guard, and any value can be assigned until the database checks
		/// it on save.
		/// </summary>
		private int _ProductAttributeDefinitionID;
		/// <summary>
		/// Maps to a nullable NVarChar(256). The length is not enforced before the row is saved.
		/// </summary>
		private string _Text;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		/// <summary>
		/// Runs Initialize, the same hook OnDeserializing uses.
		/// </summary>
		public ProductAttributeDefinitionSelection() {
			this.Initialize();
		}

		/// <summary>
		/// The identity key is generated by the database and read back into the field after insert,
		/// so it stays 0 on a new object until it is saved.
		/// </summary>
		[Column(Storage="_ProductAttributeDefinitionSelectionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ProductAttributeDefinitionSelectionID {
			get {
				return this._ProductAttributeDefinitionSelectionID;
			}
			
			set {
				// Unchanged values return without any events. A change raises PropertyChanging,
				// then writes, then raises PropertyChanged with this property's name.
				if ((this._ProductAttributeDefinitionSelectionID != value)) {
					this.SendPropertyChanging();
					this._ProductAttributeDefinitionSelectionID = value;
					this.SendPropertyChanged("ProductAttributeDefinitionSelectionID");
				}
			}
		}

		[Column(Storage="_ProductAttributeDefinitionID", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=2)]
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

		[Column(Storage="_Text", DbType="NVarChar(256)")]
		[DataMember(Order=3)]
		public string Text {
			get {
				return this._Text;
			}
			
			set {
				if ((this._Text != value)) {
					this.SendPropertyChanging();
					this._Text = value;
					this.SendPropertyChanged("Text");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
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
		[DataMember(Order=5)]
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
		[DataMember(Order=6)]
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
		/// The concurrency token is written by the database. It is checked on update and delete,
		/// and refreshed after every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=7)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// This is a reference comparison of byte arrays. A copy with equal contents still
				// fires both events.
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
			// The handler is added without a lock. The swap succeeds only if no other thread
			// replaced the delegate since it was read.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// If the returned value is not the one read, the list changed underneath, so
					// the combine is redone on the newer list.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Same loop for removal. Removing an absent handler is a no-op, and removing the last
			// handler leaves null.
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
			// The changed event is stored separately and updated with the same retry loop.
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
			// A null field means no subscribers, so nothing is raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// Allocates args carrying the name the setter passed in.
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Nothing to reset for this entity, because it has no association references.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>ProductAttributeDefinitionSelection</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserialization skips the constructor, so the initializer runs here instead.
			Initialize();
		}
	}
}
