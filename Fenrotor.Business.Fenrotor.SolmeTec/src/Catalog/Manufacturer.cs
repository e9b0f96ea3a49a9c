/*
 * Maps one row of dbo.SolmeTec_Manufacturer to an object that LINQ to SQL can track and the data
 * contract serializer can write. Each mapped property keeps its value in the private field named
 * by its Column attribute's Storage. A setter that sees a different value does three things in a
 * fixed order: it raises PropertyChanging, writes the field, and raises PropertyChanged with the
 * property's name. That order lets a tracking DataContext keep the original value before the
 * write. The two event delegate fields are the only state shared between setters and subscribers,
 * and they are updated without locks.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Manufacturer</c>.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Manufacturer")]
	[KnownType(typeof(Manufacturer))]
	[Serializable]
	public partial class Manufacturer :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging raise on
		/// every Manufacturer, so a raise allocates nothing. A listener therefore learns only that
		/// some property of the sender is about to change, not which one.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Marked NonSerialized and not data members, so subscribers are never written out; a copy
		/// rebuilt from a stream starts with no listeners and must be subscribed again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ManufacturerID;
		private int _PortalID;
		private string _ManufacturerKey;
		private System.Xml.Linq.XElement _Name;
		private System.Xml.Linq.XElement _Description;
		private System.Xml.Linq.XElement _PageTitle;
		private System.Xml.Linq.XElement _MetaDescription;
		private System.Xml.Linq.XElement _MetaKeywords;
		private System.Xml.Linq.XElement _Extension;
		private System.Xml.Linq.XElement _UrlName;
		private string _Email;
		private string _Phone;
		private string _DisplayTemplate;
		private int _DisplayOrder;
		private bool _Published;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		
		/// <summary>
		/// Runs the same per-instance setup that OnDeserializing runs, so constructed and
		/// deserialized objects start alike.
		/// </summary>
		public Manufacturer() {
			this.Initialize();
		}

		/// <summary>
		/// The database assigns this identity key on insert, and AutoSync.OnInsert makes LINQ to
		/// SQL write the generated value back here after SubmitChanges; a new object reads 0 until
		/// then.
		/// </summary>
		[Column(Storage="_ManufacturerID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int ManufacturerID {
			get {
				return this._ManufacturerID;
			}
			
			set {
				// The guard keeps a repeated write silent: setting 7 when the field already holds
				// 7 raises neither event, so the entity is not reported as changed.
				if ((this._ManufacturerID != value)) {
					this.SendPropertyChanging();
					this._ManufacturerID = value;
					this.SendPropertyChanged("ManufacturerID");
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

		[Column(Storage="_ManufacturerKey", DbType="NVarChar(256)")]
		[DataMember(Order=3)]
		public string ManufacturerKey {
			get {
				return this._ManufacturerKey;
			}
			
			set {
				// For strings, != compares the characters (ordinal, case-sensitive), so another
				// instance with the same text raises no events, while "Abc" replacing "abc" does.
				if ((this._ManufacturerKey != value)) {
					this.SendPropertyChanging();
					this._ManufacturerKey = value;
					this.SendPropertyChanged("ManufacturerKey");
				}
			}
		}

		/// <summary>
		/// The xml columns carry UpdateCheck.Never because SQL Server cannot compare xml values
		/// with =, so they cannot take part in the original-value check of an update; RowVersion
		/// covers concurrency instead.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=4)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// XElement is compared by reference here. Assigning a freshly parsed element with
				// identical markup still raises both events, while editing the stored element in
				// place goes through no setter and raises none.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Description", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=5)]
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

		[Column(Storage="_PageTitle", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public System.Xml.Linq.XElement PageTitle {
			get {
				return this._PageTitle;
			}
			
			set {
				if ((this._PageTitle != value)) {
					this.SendPropertyChanging();
					this._PageTitle = value;
					this.SendPropertyChanged("PageTitle");
				}
			}
		}

		[Column(Storage="_MetaDescription", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=7)]
		public System.Xml.Linq.XElement MetaDescription {
			get {
				return this._MetaDescription;
			}
			
			set {
				if ((this._MetaDescription != value)) {
					this.SendPropertyChanging();
					this._MetaDescription = value;
					this.SendPropertyChanged("MetaDescription");
				}
			}
		}

		[Column(Storage="_MetaKeywords", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=8)]
		public System.Xml.Linq.XElement MetaKeywords {
			get {
				return this._MetaKeywords;
			}
			
			set {
				if ((this._MetaKeywords != value)) {
					this.SendPropertyChanging();
					this._MetaKeywords = value;
					this.SendPropertyChanged("MetaKeywords");
				}
			}
		}

		[Column(Storage="_Extension", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=9)]
		public System.Xml.Linq.XElement Extension {
			get {
				return this._Extension;
			}
			
			set {
				if ((this._Extension != value)) {
					this.SendPropertyChanging();
					this._Extension = value;
					this.SendPropertyChanged("Extension");
				}
			}
		}

		[Column(Storage="_UrlName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=10)]
		public System.Xml.Linq.XElement UrlName {
			get {
				return this._UrlName;
			}
			
			set {
				if ((this._UrlName != value)) {
					this.SendPropertyChanging();
					this._UrlName = value;
					this.SendPropertyChanged("UrlName");
				}
			}
		}

		[Column(Storage="_Email", DbType="NVarChar(256)")]
		[DataMember(Order=11)]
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
		[DataMember(Order=12)]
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

		[Column(Storage="_DisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=13)]
		public string DisplayTemplate {
			get {
				return this._DisplayTemplate;
			}
			
			set {
				if ((this._DisplayTemplate != value)) {
					this.SendPropertyChanging();
					this._DisplayTemplate = value;
					this.SendPropertyChanged("DisplayTemplate");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=14)]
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

		[Column(Storage="_Published", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=15)]
		public bool Published {
			get {
				return this._Published;
			}
			
			set {
				if ((this._Published != value)) {
					this.SendPropertyChanging();
					this._Published = value;
					this.SendPropertyChanged("Published");
				}
			}
		}

		/// <summary>
		/// A new object holds DateTime.MinValue, which is below the lowest value the SQL Server
		/// datetime type can store, so CreateDate must be assigned before the row is inserted.
		/// </summary>
		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=16)]
		public System.DateTime CreateDate {
			get {
				return this._CreateDate;
			}
			
			set {
				// DateTime equality looks at ticks only, so a value that differs from the stored
				// one only in Kind counts as unchanged and raises no events.
				if ((this._CreateDate != value)) {
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}

		[Column(Storage="_UpdateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=17)]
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
		/// IsVersion makes LINQ to SQL put this value into the WHERE clause of updates and deletes,
		/// so a row changed elsewhere since it was read fails with a change conflict.
		/// AutoSync.Always reloads the new version after every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=18)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Arrays compare by reference, so a new array holding the same bytes still raises
				// both events.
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
			// Lock-free subscribe: read the current delegate, build a combined one, and publish it
			// only if the field still holds what was read; otherwise retry against the newer
			// value. Delegates are immutable, so a lost race never corrupts a handler list.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// Trace: thread A reads H1 and builds H1+A, while thread B stores H1+B.
					// CompareExchange finds H1+B instead of H1, stores nothing and returns H1+B.
					// That differs from oldEvent, so A loops and builds H1+B+A.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Delegate.Remove drops the last occurrence of value. Removing a handler that
					// was never added yields the same delegate, so the exchange succeeds at once
					// and nothing changes.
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
			// With no subscriber this does nothing, so setters on an untracked object cost only
			// the comparison and the field write.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Holds no per-instance setup for this type; it is reached from both the constructor and
		/// OnDeserializing.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>Manufacturer</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// The data contract serializer does not run constructors, so this hook is where
			// Initialize runs for deserialized copies, before their members are filled in.
			Initialize();
		}
	}
}
