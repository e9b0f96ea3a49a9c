/*
 * Maps one row of dbo.SolmeTec_Product for LINQ to SQL and data contract serialization, and links
 * it to its Favorite rows. Every scalar property follows one pattern: the setter compares against
 * its backing field and acts only on a difference. On a difference it raises PropertyChanging with
 * shared empty arguments, stores the value, then raises PropertyChanged with the property's name.
 * The Favorites set is built in Initialize, which both the constructor and the OnDeserializing
 * hook call. Its attach and detach callbacks keep each Favorite's Product reference in step with
 * membership, and subscriptions live in two non-serialized delegate fields updated by
 * compare-and-swap loops.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Threading;
namespace Fenrotor.Business.Fenrotor.SolmeTec {
	
	///<summary>
	///Represents a row from <c>dbo.SolmeTec_Product</c>: a product of the catalog; its variants carry the prices and stock.
	///</summary>
	[DataContract]
	[Table(Name="dbo.SolmeTec_Product")]
	[KnownType(typeof(Product))]
	[Serializable]
	public partial class Product :
		INotifyPropertyChanging,
		INotifyPropertyChanged {
		
		/// <summary>
		/// Shared by all instances and all properties. Because its name is empty, a
		/// PropertyChanging listener cannot tell which property is about to change, or whether the
		/// change is to the Favorites set.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Excluded from binary serialization and not data members, so a deserialized Product has
		/// no subscribers until handlers are attached again.
		/// </summary>
		[NonSerialized] private PropertyChangingEventHandler PropertyChangingEvent;
		[NonSerialized] private PropertyChangedEventHandler PropertyChangedEvent;

		private int _ProductID;
		private int _PortalID;
		private string _ProductKey;
		private int _ProductType;
		/// <summary>
		/// Nullable columns map to Nullable&lt;int&gt;, so null here is stored as SQL NULL. The
		/// non-nullable int fields start at 0 on a new object and are written as 0 if left unset.
		/// </summary>
		private Nullable<int> _SellerID;
		private Nullable<int> _ProductAttributeGroupID;
		/// <summary>
		/// Each XElement field holds a whole xml column value; null maps to SQL NULL.
		/// </summary>
		private System.Xml.Linq.XElement _Name;
		private System.Xml.Linq.XElement _Summary;
		private System.Xml.Linq.XElement _Overview;
		private System.Xml.Linq.XElement _OverviewName;
		private System.Xml.Linq.XElement _Specifications;
		private System.Xml.Linq.XElement _SpecificationsName;
		private System.Xml.Linq.XElement _Terms;
		private System.Xml.Linq.XElement _TermsName;
		private System.Xml.Linq.XElement _FAQ;
		private System.Xml.Linq.XElement _FAQName;
		private System.Xml.Linq.XElement _BuyingGuide;
		private System.Xml.Linq.XElement _BuyingGuideName;
		private System.Xml.Linq.XElement _PageTitle;
		private System.Xml.Linq.XElement _MetaDescription;
		private System.Xml.Linq.XElement _MetaKeywords;
		private System.Xml.Linq.XElement _UrlName;
		private System.Xml.Linq.XElement _Extension;
		private System.Xml.Linq.XElement _DynamicFormCode;
		private System.Xml.Linq.XElement _AvailabilityRule;
		private int _DisplayOrder;
		private string _DisplayTemplate;
		private string _ProductDetailUrl;
		private string _CountryCodes;
		private string _RedirectUrl;
		private bool _Active;
		private bool _Published;
		private bool _Featured;
		private bool _Deleted;
		private bool _AllowInternetOrder;
		private bool _AllowPhoneOrder;
		private bool _AllowProductReview;
		private bool _ShowAddToCart;
		private bool _ShowAddToWishList;
		private bool _ShowBuyNow;
		private bool _ShowInventory;
		private bool _ShowMSRP;
		private bool _ShowPrice;
		private bool _ShowQuantity;
		private bool _ShowRewardPoints;
		private bool _ShowSKU;
		private bool _ShowSavings;
		private bool _ShowSeeDetails;
		private bool _ShowSocialShare;
		private bool _ShowUpdate;
		private Nullable<System.DateTime> _StartDate;
		private Nullable<System.DateTime> _StopDate;
		private System.DateTime _CreateDate;
		private System.DateTime _UpdateDate;
		private byte[] _RowVersion;
		/// <summary>
		/// Neither a DataMember nor serializable, so related favorites travel with no serializer; a
		/// deserialized Product receives an empty set from Initialize.
		/// </summary>
		[NonSerialized] private EntitySet<Favorite> _Favorites;
		
		/// <summary>
		/// Initialize must run here. Without it _Favorites stays null, and the Favorites getter,
		/// the Favorites setter and the association callbacks would have no set to work on.
		/// </summary>
		public Product() {
			this.Initialize();
		}

		/// <summary>
		/// Identity key filled by the database; AutoSync.OnInsert copies the generated number back
		/// after the insert is submitted, and until then a new Product reports 0. It is also the
		/// ThisKey of the Favorites association, so Favorite rows are matched against it.
		/// </summary>
		[Column(Storage="_ProductID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=1)]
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
		/// The column allows 256 characters, but the setter accepts any string, including null,
		/// without checking length.
		/// </summary>
		[Column(Storage="_ProductKey", DbType="NVarChar(256)")]
		[DataMember(Order=3)]
		public string ProductKey {
			get {
				return this._ProductKey;
			}
			
			set {
				if ((this._ProductKey != value)) {
					this.SendPropertyChanging();
					this._ProductKey = value;
					this.SendPropertyChanged("ProductKey");
				}
			}
		}

		/// <summary>
		/// A plain int with no range check: any value, negatives included, is stored and reported
		/// as a change.
		/// </summary>
		[Column(Storage="_ProductType", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=4)]
		public int ProductType {
			get {
				return this._ProductType;
			}
			
			set {
				if ((this._ProductType != value)) {
					this.SendPropertyChanging();
					this._ProductType = value;
					this.SendPropertyChanged("ProductType");
				}
			}
		}

		[Column(Storage="_SellerID", DbType="Int")]
		[DataMember(Order=5)]
		public Nullable<int> SellerID {
			get {
				return this._SellerID;
			}
			
			set {
				// Lifted comparison on Nullable<int>. Null against null is equal and silent, null
				// against 3 differs and raises both events, and 3 against 3 is silent.
				if ((this._SellerID != value)) {
					this.SendPropertyChanging();
					this._SellerID = value;
					this.SendPropertyChanged("SellerID");
				}
			}
		}

		[Column(Storage="_ProductAttributeGroupID", DbType="Int")]
		[DataMember(Order=6)]
		public Nullable<int> ProductAttributeGroupID {
			get {
				return this._ProductAttributeGroupID;
			}
			
			set {
				if ((this._ProductAttributeGroupID != value)) {
					this.SendPropertyChanging();
					this._ProductAttributeGroupID = value;
					this.SendPropertyChanged("ProductAttributeGroupID");
				}
			}
		}

		/// <summary>
		/// Xml columns use UpdateCheck.Never because SQL Server cannot compare xml with =;
		/// concurrency for this row rests on RowVersion.
		/// </summary>
		[Column(Storage="_Name", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=7)]
		public System.Xml.Linq.XElement Name {
			get {
				return this._Name;
			}
			
			set {
				// Comparison is by reference. Replacing Name with XElement.Parse of the same
				// markup counts as a change, while calling SetValue or Add on the element already
				// held bypasses the setter and raises nothing.
				if ((this._Name != value)) {
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[Column(Storage="_Summary", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=8)]
		public System.Xml.Linq.XElement Summary {
			get {
				return this._Summary;
			}
			
			set {
				if ((this._Summary != value)) {
					this.SendPropertyChanging();
					this._Summary = value;
					this.SendPropertyChanged("Summary");
				}
			}
		}

		[Column(Storage="_Overview", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=9)]
		public System.Xml.Linq.XElement Overview {
			get {
				return this._Overview;
			}
			
			set {
				if ((this._Overview != value)) {
					this.SendPropertyChanging();
					this._Overview = value;
					this.SendPropertyChanged("Overview");
				}
			}
		}

		[Column(Storage="_OverviewName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=10)]
		public System.Xml.Linq.XElement OverviewName {
			get {
				return this._OverviewName;
			}
			
			set {
				if ((this._OverviewName != value)) {
					this.SendPropertyChanging();
					this._OverviewName = value;
					this.SendPropertyChanged("OverviewName");
				}
			}
		}

		[Column(Storage="_Specifications", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=11)]
		public System.Xml.Linq.XElement Specifications {
			get {
				return this._Specifications;
			}
			
			set {
				if ((this._Specifications != value)) {
					this.SendPropertyChanging();
					this._Specifications = value;
					this.SendPropertyChanged("Specifications");
				}
			}
		}

		[Column(Storage="_SpecificationsName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=12)]
		public System.Xml.Linq.XElement SpecificationsName {
			get {
				return this._SpecificationsName;
			}
			
			set {
				if ((this._SpecificationsName != value)) {
					this.SendPropertyChanging();
					this._SpecificationsName = value;
					this.SendPropertyChanged("SpecificationsName");
				}
			}
		}

		[Column(Storage="_Terms", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=13)]
		public System.Xml.Linq.XElement Terms {
			get {
				return this._Terms;
			}
			
			set {
				if ((this._Terms != value)) {
					this.SendPropertyChanging();
					this._Terms = value;
					this.SendPropertyChanged("Terms");
				}
			}
		}

		[Column(Storage="_TermsName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=14)]
		public System.Xml.Linq.XElement TermsName {
			get {
				return this._TermsName;
			}
			
			set {
				if ((this._TermsName != value)) {
					this.SendPropertyChanging();
					this._TermsName = value;
					this.SendPropertyChanged("TermsName");
				}
			}
		}

		[Column(Storage="_FAQ", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=15)]
		public System.Xml.Linq.XElement FAQ {
			get {
				return this._FAQ;
			}
			
			set {
				if ((this._FAQ != value)) {
					this.SendPropertyChanging();
					this._FAQ = value;
					this.SendPropertyChanged("FAQ");
				}
			}
		}

		[Column(Storage="_FAQName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=16)]
		public System.Xml.Linq.XElement FAQName {
			get {
				return this._FAQName;
			}
			
			set {
				if ((this._FAQName != value)) {
					this.SendPropertyChanging();
					this._FAQName = value;
					this.SendPropertyChanged("FAQName");
				}
			}
		}

		[Column(Storage="_BuyingGuide", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=17)]
		public System.Xml.Linq.XElement BuyingGuide {
			get {
				return this._BuyingGuide;
			}
			
			set {
				if ((this._BuyingGuide != value)) {
					this.SendPropertyChanging();
					this._BuyingGuide = value;
					this.SendPropertyChanged("BuyingGuide");
				}
			}
		}

		[Column(Storage="_BuyingGuideName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=18)]
		public System.Xml.Linq.XElement BuyingGuideName {
			get {
				return this._BuyingGuideName;
			}
			
			set {
				if ((this._BuyingGuideName != value)) {
					this.SendPropertyChanging();
					this._BuyingGuideName = value;
					this.SendPropertyChanged("BuyingGuideName");
				}
			}
		}

		[Column(Storage="_PageTitle", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=19)]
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
		[DataMember(Order=20)]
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
		[DataMember(Order=21)]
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

		[Column(Storage="_UrlName", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=22)]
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

		[Column(Storage="_Extension", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=23)]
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

		[Column(Storage="_DynamicFormCode", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=24)]
		public System.Xml.Linq.XElement DynamicFormCode {
			get {
				return this._DynamicFormCode;
			}
			
			set {
				if ((this._DynamicFormCode != value)) {
					this.SendPropertyChanging();
					this._DynamicFormCode = value;
					this.SendPropertyChanged("DynamicFormCode");
				}
			}
		}

		[Column(Storage="_AvailabilityRule", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=25)]
		public System.Xml.Linq.XElement AvailabilityRule {
			get {
				return this._AvailabilityRule;
			}
			
			set {
				if ((this._AvailabilityRule != value)) {
					this.SendPropertyChanging();
					this._AvailabilityRule = value;
					this.SendPropertyChanged("AvailabilityRule");
				}
			}
		}

		/// <summary>
		/// The countries (comma separated ISO codes) the product is sold to; empty for every country.
		/// </summary>
		[Column(Storage="_CountryCodes", DbType="NVarChar(MAX)")]
		[DataMember(Order=55)]
		public string CountryCodes {
			// DataMember Order 55 is the highest in the class, so the data contract serializer
			// writes this property last, after RowVersion at 54, even though it is declared among
			// the earlier members. Changing the number moves it in the serialized order.
			// NVarChar(MAX) puts no length cap on the list.
			get {
				return this._CountryCodes;
			}
			
			set {
				// The comparison is ordinal and case-sensitive, so replacing a stored list with
				// the same codes in another case counts as a change.
				if ((this._CountryCodes != value)) {
					this.SendPropertyChanging();
					this._CountryCodes = value;
					this.SendPropertyChanged("CountryCodes");
				}
			}
		}

		[Column(Storage="_DisplayOrder", DbType="Int NOT NULL", CanBeNull=false)]
		[DataMember(Order=26)]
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

		[Column(Storage="_DisplayTemplate", DbType="NVarChar(256)")]
		[DataMember(Order=27)]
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

		[Column(Storage="_ProductDetailUrl", DbType="NVarChar(256)")]
		[DataMember(Order=28)]
		public string ProductDetailUrl {
			get {
				return this._ProductDetailUrl;
			}
			
			set {
				if ((this._ProductDetailUrl != value)) {
					this.SendPropertyChanging();
					this._ProductDetailUrl = value;
					this.SendPropertyChanged("ProductDetailUrl");
				}
			}
		}

		[Column(Storage="_RedirectUrl", DbType="NVarChar(256)")]
		[DataMember(Order=29)]
		public string RedirectUrl {
			get {
				return this._RedirectUrl;
			}
			
			set {
				if ((this._RedirectUrl != value)) {
					this.SendPropertyChanging();
					this._RedirectUrl = value;
					this.SendPropertyChanged("RedirectUrl");
				}
			}
		}

		/// <summary>
		/// Like every Bit NOT NULL flag that follows, this starts as false on a new Product and is
		/// written as 0 unless set before submitting.
		/// </summary>
		[Column(Storage="_Active", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=30)]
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

		[Column(Storage="_Published", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=31)]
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

		[Column(Storage="_Featured", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=32)]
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

		[Column(Storage="_Deleted", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=33)]
		public bool Deleted {
			get {
				return this._Deleted;
			}
			
			set {
				// The setter only stores the flag and raises the change events; it neither touches
				// Favorites nor removes the row.
				if ((this._Deleted != value)) {
					this.SendPropertyChanging();
					this._Deleted = value;
					this.SendPropertyChanged("Deleted");
				}
			}
		}

		[Column(Storage="_AllowInternetOrder", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=34)]
		public bool AllowInternetOrder {
			get {
				return this._AllowInternetOrder;
			}
			
			set {
				if ((this._AllowInternetOrder != value)) {
					this.SendPropertyChanging();
					this._AllowInternetOrder = value;
					this.SendPropertyChanged("AllowInternetOrder");
				}
			}
		}

		[Column(Storage="_AllowPhoneOrder", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=35)]
		public bool AllowPhoneOrder {
			get {
				return this._AllowPhoneOrder;
			}
			
			set {
				if ((this._AllowPhoneOrder != value)) {
					this.SendPropertyChanging();
					this._AllowPhoneOrder = value;
					this.SendPropertyChanged("AllowPhoneOrder");
				}
			}
		}

		[Column(Storage="_AllowProductReview", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=36)]
		public bool AllowProductReview {
			get {
				return this._AllowProductReview;
			}
			
			set {
				if ((this._AllowProductReview != value)) {
					this.SendPropertyChanging();
					this._AllowProductReview = value;
					this.SendPropertyChanged("AllowProductReview");
				}
			}
		}

		[Column(Storage="_ShowAddToCart", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=37)]
		public bool ShowAddToCart {
			get {
				return this._ShowAddToCart;
			}
			
			set {
				if ((this._ShowAddToCart != value)) {
					this.SendPropertyChanging();
					this._ShowAddToCart = value;
					this.SendPropertyChanged("ShowAddToCart");
				}
			}
		}

		[Column(Storage="_ShowAddToWishList", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=38)]
		public bool ShowAddToWishList {
			get {
				return this._ShowAddToWishList;
			}
			
			set {
				if ((this._ShowAddToWishList != value)) {
					this.SendPropertyChanging();
					this._ShowAddToWishList = value;
					this.SendPropertyChanged("ShowAddToWishList");
				}
			}
		}

		[Column(Storage="_ShowBuyNow", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=39)]
		public bool ShowBuyNow {
			get {
				return this._ShowBuyNow;
			}
			
			set {
				if ((this._ShowBuyNow != value)) {
					this.SendPropertyChanging();
					this._ShowBuyNow = value;
					this.SendPropertyChanged("ShowBuyNow");
				}
			}
		}

		[Column(Storage="_ShowInventory", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=40)]
		public bool ShowInventory {
			get {
				return this._ShowInventory;
			}
			
			set {
				if ((this._ShowInventory != value)) {
					this.SendPropertyChanging();
					this._ShowInventory = value;
					this.SendPropertyChanged("ShowInventory");
				}
			}
		}

		[Column(Storage="_ShowMSRP", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=41)]
		public bool ShowMSRP {
			get {
				return this._ShowMSRP;
			}
			
			set {
				if ((this._ShowMSRP != value)) {
					this.SendPropertyChanging();
					this._ShowMSRP = value;
					this.SendPropertyChanged("ShowMSRP");
				}
			}
		}

		[Column(Storage="_ShowPrice", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=42)]
		public bool ShowPrice {
			get {
				return this._ShowPrice;
			}
			
			set {
				if ((this._ShowPrice != value)) {
					this.SendPropertyChanging();
					this._ShowPrice = value;
					this.SendPropertyChanged("ShowPrice");
				}
			}
		}

		[Column(Storage="_ShowQuantity", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=43)]
		public bool ShowQuantity {
			get {
				return this._ShowQuantity;
			}
			
			set {
				if ((this._ShowQuantity != value)) {
					this.SendPropertyChanging();
					this._ShowQuantity = value;
					this.SendPropertyChanged("ShowQuantity");
				}
			}
		}

		[Column(Storage="_ShowRewardPoints", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=44)]
		public bool ShowRewardPoints {
			get {
				return this._ShowRewardPoints;
			}
			
			set {
				if ((this._ShowRewardPoints != value)) {
					this.SendPropertyChanging();
					this._ShowRewardPoints = value;
					this.SendPropertyChanged("ShowRewardPoints");
				}
			}
		}

		[Column(Storage="_ShowSKU", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=45)]
		public bool ShowSKU {
			get {
				return this._ShowSKU;
			}
			
			set {
				if ((this._ShowSKU != value)) {
					this.SendPropertyChanging();
					this._ShowSKU = value;
					this.SendPropertyChanged("ShowSKU");
				}
			}
		}

		[Column(Storage="_ShowSavings", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=46)]
		public bool ShowSavings {
			get {
				return this._ShowSavings;
			}
			
			set {
				if ((this._ShowSavings != value)) {
					this.SendPropertyChanging();
					this._ShowSavings = value;
					this.SendPropertyChanged("ShowSavings");
				}
			}
		}

		[Column(Storage="_ShowSeeDetails", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=47)]
		public bool ShowSeeDetails {
			get {
				return this._ShowSeeDetails;
			}
			
			set {
				if ((this._ShowSeeDetails != value)) {
					this.SendPropertyChanging();
					this._ShowSeeDetails = value;
					this.SendPropertyChanged("ShowSeeDetails");
				}
			}
		}

		[Column(Storage="_ShowSocialShare", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=48)]
		public bool ShowSocialShare {
			get {
				return this._ShowSocialShare;
			}
			
			set {
				if ((this._ShowSocialShare != value)) {
					this.SendPropertyChanging();
					this._ShowSocialShare = value;
					this.SendPropertyChanged("ShowSocialShare");
				}
			}
		}

		[Column(Storage="_ShowUpdate", DbType="Bit NOT NULL", CanBeNull=false)]
		[DataMember(Order=49)]
		public bool ShowUpdate {
			get {
				return this._ShowUpdate;
			}
			
			set {
				if ((this._ShowUpdate != value)) {
					this.SendPropertyChanging();
					this._ShowUpdate = value;
					this.SendPropertyChanged("ShowUpdate");
				}
			}
		}

		/// <summary>
		/// Both dates are nullable, so null is a state kept and written as SQL NULL. Nothing in
		/// this class checks that StartDate comes before StopDate.
		/// </summary>
		[Column(Storage="_StartDate", DbType="DateTime")]
		[DataMember(Order=50)]
		public Nullable<System.DateTime> StartDate {
			get {
				return this._StartDate;
			}
			
			set {
				// Lifted comparison: null to a value, or a value to null, raises both events. Two
				// values with equal ticks do not, even when their Kind differs.
				if ((this._StartDate != value)) {
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
				}
			}
		}

		[Column(Storage="_StopDate", DbType="DateTime")]
		[DataMember(Order=51)]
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

		/// <summary>
		/// A new object holds DateTime.MinValue, which is below the lowest value the SQL Server
		/// datetime type can store, so CreateDate and UpdateDate both need real values before an
		/// insert.
		/// </summary>
		[Column(Storage="_CreateDate", DbType="DateTime NOT NULL", CanBeNull=false)]
		[DataMember(Order=52)]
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
		[DataMember(Order=53)]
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
		/// The version column drives optimistic concurrency. LINQ to SQL compares it in the WHERE
		/// clause of updates and deletes, and through AutoSync.Always reloads the new value after
		/// each insert and update. An edit made elsewhere in between surfaces as a change conflict
		/// on submit.
		/// </summary>
		[Column(Storage="_RowVersion", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", IsDbGenerated=true, IsVersion=true, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=54)]
		public byte[] RowVersion {
			get {
				return this._RowVersion;
			}
			
			set {
				// Arrays compare by reference, so copying the same bytes into a new array still
				// counts as a change.
				if ((this._RowVersion != value)) {
					this.SendPropertyChanging();
					this._RowVersion = value;
					this.SendPropertyChanged("RowVersion");
				}
			}
		}

		/// <summary>
		/// One-to-many link: a Favorite belongs to this product when its ProductID, the OtherKey,
		/// equals this object's ProductID.
		/// </summary>
		[Association(Name="Product_SolmeTec_Favorite", Storage="_Favorites", ThisKey="ProductID", OtherKey="ProductID")]
		public EntitySet<Favorite> Favorites {
			get {
				return this._Favorites;
			}
			
			set {
				// Assign replaces the contents of the existing set rather than the set object, so
				// the callbacks wired in Initialize stay in place. It requires Initialize to have
				// run, because a null _Favorites makes this line throw.
				this._Favorites.Assign(value);
			}
		}

		///<summary>
		///Occurs when a property value is about to change.
		///</summary>
		public event PropertyChangingEventHandler PropertyChanging {
			// Lock-free subscribe: read the field, combine with the new handler, and publish only
			// if the field is unchanged since the read; otherwise loop with the value another
			// thread stored. Delegates are immutable, so a lost race never damages a handler list.
			add {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					PropertyChangingEventHandler dstEvent = (PropertyChangingEventHandler)Delegate.Combine(oldEvent, value);
					// Trace: thread A reads H1 and builds H1+A while thread B stores H1+B.
					// CompareExchange sees H1+B rather than H1, writes nothing and returns H1+B.
					// The loop condition then fails, and A retries to produce H1+B+A.
					newEvent = Interlocked.CompareExchange(ref this.PropertyChangingEvent, dstEvent, oldEvent);
				}
				while ((newEvent != oldEvent));
			}
			remove {
				PropertyChangingEventHandler oldEvent;
				PropertyChangingEventHandler newEvent = this.PropertyChangingEvent;
				do {
					oldEvent = newEvent;
					// Delegate.Remove takes out the last matching handler. If value was never
					// subscribed, the result equals the current delegate, the exchange succeeds on
					// the first pass, and nothing changes.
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
			// Uses the same compare-and-swap pattern for the changed event. The two event fields
			// are independent, so a subscription to one never retries because of traffic on the
			// other.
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
			// The null check makes notification optional: a Product with no listeners only writes
			// its fields.
			if ((this.PropertyChangingEvent != null)) {
				this.PropertyChangingEvent(this, emptyChangingEventArgs);
			}
		}
		
		///<summary>
		///Sends a <c>PropertyChanged</c> event for a given <paramref name="propertyName" />.
		///</summary>
		public virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChangedEvent != null)) {
				// Each raise allocates new arguments carrying exactly the name passed in. The
				// setters pass their names as string literals, so a renamed property keeps
				// reporting the literal until it is edited too.
				this.PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Called by the EntitySet when a Favorite is added. PropertyChanging is raised first so a
		/// tracking listener notes this product before the set changes, and then the Favorite is
		/// pointed back at this product so both sides agree.
		/// </summary>
		private void attach_Favorites(Favorite entity) {
			this.SendPropertyChanging();
			entity.Product = this;
		}

		/// <summary>
		/// Called by the EntitySet when a Favorite is removed. It raises PropertyChanging, then
		/// clears the Favorite's Product reference; this callback itself deletes nothing.
		/// </summary>
		private void detach_Favorites(Favorite entity) {
			this.SendPropertyChanging();
			entity.Product = null;
		}

		private void Initialize() {
			// The two callbacks bind the set to this instance. A set built any other way would
			// accept additions without setting their back-reference.
			this._Favorites = new EntitySet<Favorite>(new Action<Favorite>(this.attach_Favorites), new Action<Favorite>(this.detach_Favorites));
		}

		///<summary>
		///Enables serialization of a <c>Product</c> instance.
		///</summary>
		[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
		[OnDeserializing]
		public void OnDeserializing(StreamingContext context) {
			// The data contract serializer skips constructors, so without this hook a deserialized
			// Product would hold a null _Favorites. Running Initialize before the members are read
			// gives it an empty set with its callbacks wired.
			Initialize();
		}
	}
}
