/*
 * Gallery holds one row of dbo.SolmeTec_Gallery, a media entry linked through nullable keys to a
 * category, a product or a product variant. LINQ to SQL maps the columns through the Column
 * attributes on each property, and DataContract serialization writes the same members in
 * DataMember order. Each setter writes only when the value differs, and it raises PropertyChanging
 * before the write and PropertyChanged with the property name after it, so a change tracker can
 * record the original value. The two events store their handlers in non-serialized delegate
 * fields, updated with a lock-free compare-and-swap loop. Initialize is the shared setup hook, run
 * both by the constructor and before deserialization fills the members.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Gallery</c>: a media file (image, video, document) of a category, product or variant.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Gallery")]
	[KnownType(typeof(Gallery))]
	[Serializable]
	public partial class Gallery :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// A single static args object serves every PropertyChanging notification of every Gallery,
		/// so raising the event allocates nothing and names no property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// The NonSerialized handler fields are not carried through binary serialization, so a
		/// deserialized Gallery has no subscribers until handlers are added again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		/// <summary>
		/// Identity key assigned by the database; it is 0 on a new object until an insert is
		/// submitted and synced back.
		/// </summary>
		private int _GalleryID;
		private int _PortalID;
		/// <summary>
		/// Nullable links: a row can carry any mix of category, product and variant keys, and the
		/// controller tells product-level rows from variant-level rows by whether ProductVariantID
		/// is null.
		/// </summary>
		private Nullable<int> _CategoryID;
		private Nullable<int> _ProductID;
		private Nullable<int> _ProductVariantID;
		/// <summary>
		/// The media file, type and alternate text are stored as XML elements in Xml columns; null
		/// stands for a NULL column.
		/// </summary>
		private System.Xml.Linq.XElement _MediaFile;
		private System.Xml.Linq.XElement _MediaType;
		private System.Xml.Linq.XElement _AlternateText;
		private string _ParentKey;
		/// <summary>
		/// NOT NULL integer that GalleryController compares against the StillImage value of
		/// Gallery.MediaFormat when it picks a default image.
		/// </summary>
		private int _Format;
		/// <summary>
		/// Optional integer attributes; null means the column is NULL.
		/// </summary>
		private Nullable<int> _Family;
		private Nullable<int> _Width;
		private Nullable<int> _Height;
		/// <summary>
		/// Featured and Enabled drive default selection: only enabled rows qualify, and featured
		/// ones are chosen ahead of the others.
		/// </summary>
		private bool _Zoomable;
		private bool _Featured;
		private bool _Enabled;
		private int _DisplayOrder;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		/// <summary>
		/// Row-version bytes that the database writes; the code never computes them.
		/// </summary>
		private byte[] _RowVersion;
		
		/// <summary>
		/// Calls Initialize so construction and deserialization share one setup path.
		/// </summary>
		public Gallery() {
			this.Initialize();
		}

		/// <summary>
		/// The identity is read back after insert (AutoSync.OnInsert), and UpdateCheck.Never keeps
		/// the key out of the conflict check on update.
		/// </summary>
		[Column(Storage="_GalleryID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
		public int GalleryID {
			get {
				return this._GalleryID;
			}
			
			set {
				if ((this._GalleryID != value)) {
					this.SendPropertyChanging();
					this._GalleryID = value;
					this.SendPropertyChanged("GalleryID");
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

		[Column(Storage="_CategoryID", DbType="Int")]
		[DataMember(Order=3)]
		public Nullable<int> CategoryID {
			get {
				return this._CategoryID;
			}
			
			set {
				// The comparison is lifted over Nullable<int>: null versus 5 counts as different
				// and raises the events, while null versus null counts as equal and does nothing.
				if ((this._CategoryID != value)) {
					// PropertyChanging fires before the field changes so a listener can snapshot
					// the old value; changing the order would report the new value as the
					// original.
					this.SendPropertyChanging();
					this._CategoryID = value;
					this.SendPropertyChanged("CategoryID");
				}
			}
		}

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
		/// UpdateCheck.Never keeps this Xml column out of the WHERE clause used to detect
		/// conflicting updates.
		/// </summary>
		[Column(Storage="_MediaFile", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=6)]
		public System.Xml.Linq.XElement MediaFile {
			get {
				return this._MediaFile;
			}
			
			set {
				// XElement != compares references: assigning an equal but different element raises
				// the events, while editing the held element in place bypasses this setter and
				// raises nothing.
				if ((this._MediaFile != value)) {
					this.SendPropertyChanging();
					this._MediaFile = value;
					this.SendPropertyChanged("MediaFile");
				}
			}
		}

		[Column(Storage="_MediaType", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=7)]
		public System.Xml.Linq.XElement MediaType {
			get {
				return this._MediaType;
			}
			
			set {
				if ((this._MediaType != value)) {
					this.SendPropertyChanging();
					this._MediaType = value;
					this.SendPropertyChanged("MediaType");
				}
			}
		}

		[Column(Storage="_AlternateText", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=8)]
		public System.Xml.Linq.XElement AlternateText {
			get {
				return this._AlternateText;
			}
			
			set {
				if ((this._AlternateText != value)) {
					this.SendPropertyChanging();
					this._AlternateText = value;
					this.SendPropertyChanged("AlternateText");
				}
			}
		}

		[Column(Storage="_ParentKey", DbType="NVarChar(256)")]
		[DataMember(Order=9)]
		public string ParentKey {
			get {
				return this._ParentKey;
			}
			
			set {
				// String != compares text, so an equal string raises no events.
				if ((this._ParentKey != value)) {
					this.SendPropertyChanging();
					this._ParentKey = value;
					this.SendPropertyChanged("ParentKey");
				}
			}
		}

		/// <summary>
		/// NOT NULL, so a new object keeps 0 here unless a caller sets it.
		/// </summary>
		[Column(Storage="_Format", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=10)]
		public int Format {
			get {
				return this._Format;
			}
			
			set {
				if ((this._Format != value)) {
					this.SendPropertyChanging();
					this._Format = value;
					this.SendPropertyChanged("Format");
				}
			}
		}

		[Column(Storage="_Family", DbType="Int")]
		[DataMember(Order=11)]
		public Nullable<int> Family {
			get {
				return this._Family;
			}
			
			set {
				if ((this._Family != value)) {
					this.SendPropertyChanging();
					this._Family = value;
					this.SendPropertyChanged("Family");
				}
			}
		}

		[Column(Storage="_Width", DbType="Int")]
		[DataMember(Order=12)]
		public Nullable<int> Width {
			get {
				return this._Width;
			}
			
			set {
				if ((this._Width != value)) {
					this.SendPropertyChanging();
					this._Width = value;
					this.SendPropertyChanged("Width");
				}
			}
		}

		[Column(Storage="_Height", DbType="Int")]
		[DataMember(Order=13)]
		public Nullable<int> Height {
			get {
				return this._Height;
			}
			
			set {
				if ((this._Height != value)) {
					this.SendPropertyChanging();
					this._Height = value;
					this.SendPropertyChanged("Height");
				}
			}
		}

		[Column(Storage="_Zoomable", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=14)]
		public bool Zoomable {
			get {
				return this._Zoomable;
			}
			
			set {
				if ((this._Zoomable != value)) {
					this.SendPropertyChanging();
					this._Zoomable = value;
					this.SendPropertyChanged("Zoomable");
				}
			}
		}

		[Column(Storage="_Featured", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=15)]
		public bool Featured {
			get {
				return this._Featured;
			}
			
			set {
				if ((this._Featured != value)) {
					this.SendPropertyChanging();
					this._Featured = value;
					this.SendPropertyChanged("Featured");
				}
			}
		}

		[Column(Storage="_Enabled", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=16)]
		public bool Enabled {
			get {
				return this._Enabled;
			}
			
			set {
				if ((this._Enabled != value)) {
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
				}
			}
		}

		/// <summary>
		/// Sort key used by every controller query; nothing here keeps it unique.
		/// </summary>
		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=17)]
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
		[DataMember(Order=18)]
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
		[DataMember(Order=19)]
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
		/// IsVersion marks this as the concurrency token, and AutoSync.Always reloads it after
		/// every insert and update.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=20)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Byte arrays compare by reference, so a fresh array with identical bytes still
				// counts as a change.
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
			// Lock-free subscribe: the accessor reads the current delegate, combines it with value
			// into a new delegate, and CompareExchange stores that only if the field is unchanged
			// since the read; if another thread won the race, the loop retries with the newer
			// list.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			// Mirror of add using Delegate.Remove; removing an unknown handler yields the same
			// list, so the exchange succeeds at once and nothing changes.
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
			// Null means no subscribers, and then nothing is raised.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			// A fresh args object is built per call because it carries the property name passed by
			// the setter.
			if ((this.PropertyChangedEvent != null)) {
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Empty in this part of the partial class; any setup needed after both construction and
		/// deserialization goes here.
		/// </summary>
		private void Initialize() {
		}

		///<summary>
		///Enables serialization of a <c>Gallery</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// Deserializers do not call the constructor, so this callback, invoked before the
			// members are populated, runs Initialize on that path.
			Initialize();
		}
	}
}
