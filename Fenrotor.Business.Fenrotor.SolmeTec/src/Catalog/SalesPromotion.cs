/*
 * Maps one row of dbo.SolmeTec_SalesPromotion for LINQ to SQL and for data contract or binary
 * serialization. It holds a promotion with an XML name, an integer type, an XML rule, an active
 * flag, a display order and an optional start and stop date. Every setter ignores unchanged values
 * and otherwise raises PropertyChanging, stores the value and raises PropertyChanged, and the
 * DataContext's change tracking relies on that order. The identity key and rowversion come from
 * the database, and the rowversion is the only value checked for concurrent edits.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_SalesPromotion</c>: a store-wide promotion rule applied to product prices or orders.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_SalesPromotion")]
	[KnownType(typeof(SalesPromotion))]
	[Serializable]
	public partial class SalesPromotion :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// A single empty-name instance serves every PropertyChanging call, because the change
		/// tracker only needs to hear that the entity is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Subscribers are not serialized, so these stay null after deserialization until handlers
		/// are added again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _SalesPromotionID;
		private int _PortalID;
		/// <summary>
		/// Optional text key. The column is NVarChar(256), but the setter does not check length, so
		/// longer text fails only when the row is saved.
		/// </summary>
		private string _SalesPromotionKey;
		/// <summary>
		/// Name and PromotionRule are held as XElement trees that map to xml columns, so their
		/// content is structured XML, not plain text.
		/// </summary>
		private System.Xml.Linq.XElement _Name;
		private int _PromotionType;
		private System.Xml.Linq.XElement _PromotionRule;
		private bool _Active;
		private int _DisplayOrder;
		private Nullable<System.DateTime> _StartDate;
		private Nullable<System.DateTime> _StopDate;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		public SalesPromotion() {
			this.Initialize();
		}

		/// <summary>
		/// Filled by the identity column on insert and synced back into the entity after
		/// SubmitChanges; it is never part of a conflict check.
		/// </summary>
		[Column(Storage="_SalesPromotionID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int SalesPromotionID {
			get {
				return this._SalesPromotionID;
			}
			
			set {
				// An equal value returns early, so no events fire and the entity is not marked
				// dirty.
				if ((this._SalesPromotionID != value)) {
					this.SendPropertyChanging();
					this._SalesPromotionID = value;
					this.SendPropertyChanged("SalesPromotionID");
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
		/// A null key maps to a database NULL because this column is declared without NOT NULL.
		/// </summary>
		[Column(Storage="_SalesPromotionKey", DbType="NVarChar(256)")]
		[DataMember(Order=3)]
		public string SalesPromotionKey {
			get {
				return this._SalesPromotionKey;
			}
			
			set {
				if ((this._SalesPromotionKey != value)) {
					this.SendPropertyChanging();
					this._SalesPromotionKey = value;
					this.SendPropertyChanged("SalesPromotionKey");
				}
			}
		}

		/// <summary>
		/// Xml values cannot be compared in a SQL WHERE clause, so this column is kept out of any
		/// conflict check.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=4)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// XElement is compared by reference, so editing the existing element in place
				// never passes through this setter and raises no events; only assigning a
				// different instance does.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_PromotionType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=5)]
		public int PromotionType {
			get {
				return this._PromotionType;
			}
			
			set {
				if ((this._PromotionType != value)) {
					this.SendPropertyChanging();
					this._PromotionType = value;
					this.SendPropertyChanged("PromotionType");
				}
			}
		}

		/// <summary>
		/// The rule is stored as XML, and nothing in this class reads or checks its structure.
		/// </summary>
		[Column(Storage="_PromotionRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public System.Xml.Linq.XElement PromotionRule {
			get {
				return this._PromotionRule;
			}
			
			set {
				if ((this._PromotionRule != value)) {
					this.SendPropertyChanging();
					this._PromotionRule = value;
					this.SendPropertyChanged("PromotionRule");
				}
			}
		}

		[Column(Storage="_Active", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=7)]
		public bool Active {
			get {
				return this._Active;
			}
			
			set {
				if ((this._Active != value)) {
					this.SendPropertyChanging();
					this._Active = value;
					this.SendPropertyChanged("Active");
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

		/// <summary>
		/// StartDate and StopDate are independent nullable columns, and nothing here enforces that
		/// one comes before the other.
		/// </summary>
		[Column(Storage="_StartDate", DbType="DateTime")]
		[DataMember(Order=9)]
		public Nullable<System.DateTime> StartDate {
			get {
				return this._StartDate;
			}
			
			set {
				if ((this._StartDate != value)) {
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}

		[Column(Storage="_StopDate", DbType="DateTime")]
		[DataMember(Order=10)]
		public Nullable<System.DateTime> StopDate {
			get {
				return this._StopDate;
			}
			
			set {
				if ((this._StopDate != value)) {
					this.SendPropertyChanging();
					this._StopDate = value;
					this.SendPropertyChanged("StopDate");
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
		/// The rowversion changes on every write. LINQ to SQL puts the loaded value into update and
		/// delete statements and refreshes it after each insert and update, so a stale copy causes
		/// a change conflict.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=13)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Reference comparison on the array: a new array with identical bytes still counts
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
			// Lock-free subscription: read the current delegate, combine the new handler into it,
			// and publish only if no other thread replaced the field in the meantime, retrying
			// otherwise.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// The returned value is whatever the field held; if it differs from oldEvent,
					// the loop repeats with that newer list.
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
			// Same retry loop as add, using Delegate.Remove, which leaves the list unchanged when
			// the handler is not in it.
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
			// Safe when nothing is subscribed, as on a fresh or deserialized instance.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// A fresh args object carries the specific property name to bound UI or other
			// listeners.
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called from both the constructor and OnDeserializing, keeping construction and
		/// deserialization consistent.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>SalesPromotion</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Runs before deserialized members are assigned, standing in for the constructor that
			// deserialization skips.
			Initialize();
		}
	}
}
