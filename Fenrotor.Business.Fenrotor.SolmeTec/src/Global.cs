/*
 * Holds the store-wide constants and a few helpers used by the business layer and the screens. The
 * helpers find the DNN tab that hosts a store module, build navigation URLs for the current page,
 * and choose a default culture, country and subdivision. Every tab lookup overload ends in the
 * string overload, which searches module placements first, then tab names, and prefers a tab in
 * the current culture. Every RouteUrl overload ends in the two-collection form, which merges the
 * query parameters and calls Globals.NavigateURL on the active tab. The settings are mutable
 * static fields shared by every request in the application domain. The public const values are
 * compiled into each assembly that uses them, so a changed value reaches other assemblies only
 * when they are rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Constants and small helpers shared by the store's business layer and screens.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The date an interval (such as a return period) after the given date ends.
        /// </summary>
        public static DateTime DateTimeFromInterval(DateTime date, int interval, IntervalType intervalType)
        {
            // Casts the enum to int and passes it to RecurringSalesOrderController.AddInterval, so
            // the result depends entirely on how that method reads the number. The IntervalType
            // member values must therefore line up with the numbers AddInterval expects.
            return RecurringSalesOrderController.AddInterval(date, interval, (int)intervalType);
        }

        #region Settings

        /// <summary>
        /// Whether the controllers keep their entities in DNN's cache.
        /// </summary>
        public static bool DataCacheActive = true;

        /// <summary>
        /// Whether a portal's cache is filled on a background task rather than by the request
        /// that first needs it.
        /// </summary>
        public static bool DataCacheAsync = false;

        /// <summary>
        /// Share of the rows read per batch by a background fill, once a portal holds at least
        /// DataCacheAsyncMinCount rows.
        /// </summary>
        public static double DataCacheAsyncFetchSize = 0.25;

        /// <summary>
        /// The row count at which the batch share above takes effect. By that rule, a portal of
        /// 4000 rows with the default share of 0.25 would be read in batches of 1000 rows. These
        /// settings are public static fields, not constants, so code can change them at run time,
        /// and the change then holds for every portal in the process.
        /// </summary>
        public static int DataCacheAsyncMinCount = 1000;

        /// <summary>
        /// Milliseconds a cache fill waits for another fill of the same portal.
        /// </summary>
        public static int LockTimeout = 5000;

        #endregion

        #region Names and delimiters

        /// <summary>
        /// ApplicationName and ModuleFriendlyName hold the same text but are separate constants, so
        /// each can be changed on its own.
        /// </summary>
        public const string ApplicationName = "SolmeTec";
        public const string ModuleFriendlyName = "SolmeTec";
        public const string ParentModuleFolderName = "Fenrotor";
        /// <summary>
        /// ModuleFolder both begins and ends with a slash, and the paths below rely on that
        /// trailing slash. For example, LocalResourcePath comes out as
        /// "/DesktopModules/SolmeTec/App_LocalResources/".
        /// </summary>
        public const string ApplicationPath = FilePaths.ModuleFolder;
        public const string LocalResourcePath = FilePaths.ModuleFolder + "App_LocalResources/";
        /// <summary>
        /// Resolves to "/DesktopModules/SolmeTec/PaymentNotify.ashx", an application-rooted path
        /// with no host part.
        /// </summary>
        public const string PaymentWebHandlerFilePath = FilePaths.ModuleFolder + "PaymentNotify.ashx";
        /// <summary>
        /// Ends with a slash, unlike GetTemplatesFolderPath, so a template file name can be
        /// appended directly without a separator.
        /// </summary>
        public const string FenrotorDisplayTemplateBaseDirectory = FilePaths.ModuleFolder + "Templates/Storefront/CartSummaryDisplay/";
        public const string DefaultGalleryFilePath = "Portals/";
        public const string StorefrontDataFolderPathSuffix = "/";
        /// <summary>
        /// Built from FolderNames.Gallery and resolves to "Gallery/", the same text as
        /// FilePaths.GalleryRoot and FilePaths.ProductImagesFolder.
        /// </summary>
        public const string GalleryFolderPathSuffix = FolderNames.Gallery + "/";
        public const string DefaultValidationGroup = "Storefront";
        /// <summary>
        /// "d" is the .NET standard short date pattern, so the output follows the current culture:
        /// month/day/year under en-US and day.month.year under de-DE.
        /// </summary>
        public const string DateFormatString = "d";
        /// <summary>
        /// The value is a string, not an int, so it must be compared as text with any value read
        /// from a list or query string.
        /// </summary>
        public const string AllShippingMethods = "-1";
        /// <summary>
        /// ArraySplit is a char, while the delimiters below are strings, so it suits the
        /// string.Split(char) overload.
        /// </summary>
        public const char ArraySplit = ',';
        public const string ComboBoxDelimiter = "|";
        /// <summary>
        /// The delimiter between the levels of a hierarchical list value, such as a parent and a
        /// child joined as "Parent:Child".
        /// </summary>
        public const string ListHierarchyDelimiter = ":";
        public const string QueryStringDelimiter = "&";
        /// <summary>
        /// The RouteUrl overloads place this between each key and its value. The non-friendly
        /// overload joins the pairs with a literal "&amp;", which is the same text as
        /// QueryStringDelimiter.
        /// </summary>
        public const string QueryStringValueDelimiter = "=";
        /// <summary>
        /// A dash; a session value built with it cannot tell the delimiter apart from a dash that
        /// appears inside one of its parts.
        /// </summary>
        public const string SessionValueDelimiter = "-";

        #endregion

        #region Helpers

        /// <summary>
        /// The tab that holds the portal's module of the given definition (friendly) name; a
        /// trailing ".aspx" is ignored and a tab of that name is taken when no such module is
        /// placed. A tab in the current culture is preferred. When nothing is found the result is
        /// Null.NullInteger if <paramref name="nullIfNotFound"/> is set, else the portal's home tab.
        /// </summary>
        public static int GetLocalizedDefaultModuleTabID(int portalID, string moduleName, bool nullIfNotFound)
        {
            // A null name is treated as empty. The suffix check ignores case, so "Cart.ASPX"
            // becomes "Cart": the length 9 minus the 5 characters of ".aspx" leaves 4.
            string name = moduleName ?? "";
            if (name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 5);

            // The culture name comes from the current thread, for example "de-DE", and is matched
            // against each tab's CultureCode below.
            string culture = GetCurrentCulture();
            var tabController = new TabController();

            // Drops deleted modules and any tab that is deleted or that GetTab did not return. A
            // module placed on several tabs produces several entries, in the order DNN returns
            // them.
            var tabs = new ModuleController().GetModulesByDefinition(portalID, name).Cast<ModuleInfo>()
                .Where(m => !m.IsDeleted)
                .Select(m => tabController.GetTab(m.TabID, portalID))
                .Where(t => t != null && !t.IsDeleted)
                .ToList();
            // When no module of the definition is placed, a tab qualifies if its name equals the
            // search name ignoring case, or if it does so once its spaces are removed. This way
            // "Shopping Cart" matches "ShoppingCart".
            if (tabs.Count == 0)
            {
                tabs = tabController.GetTabsByPortal(portalID)
                    .Where(t => !t.IsDeleted && (String.Equals(t.TabName, name, StringComparison.OrdinalIgnoreCase) || String.Equals(t.TabName.Replace(" ", ""), name, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            // The tab is chosen in this order: an exact match on the culture code, then a tab with
            // no culture code, then the first tab in the list. With tabs in en-US and de-DE, a
            // current culture of fr-FR and no neutral tab, the first tab in the list wins.
            var tab = tabs.FirstOrDefault(t => String.Equals(t.CultureCode, culture, StringComparison.OrdinalIgnoreCase))
                ?? tabs.FirstOrDefault(t => String.IsNullOrEmpty(t.CultureCode))
                ?? tabs.FirstOrDefault();
            if (tab != null)
                return tab.TabID;

            // Null.NullInteger is DNN's "no value" integer, which callers must check before
            // treating the result as a tab.
            if (nullIfNotFound)
                return Null.NullInteger;

            // Even without nullIfNotFound, the result is Null.NullInteger when the portal itself
            // is not found, so every caller can receive the "no value" integer.
            var portal = new PortalController().GetPortal(portalID);
            return portal != null ? portal.HomeTabId : Null.NullInteger;
        }

        /// <summary>
        /// This form always falls back to the portal's home tab when nothing is found.
        /// </summary>
        public static int GetLocalizedDefaultModuleTabID(int portalID, string moduleName)
        {
            return GetLocalizedDefaultModuleTabID(portalID, moduleName, false);
        }

        /// <summary>
        /// The tab of the module of the given type (its definition name is the type's name).
        /// </summary>
        public static int GetLocalizedDefaultModuleTabID(int portalID, DefaultModuleType moduleType, bool nullIfNotFound)
        {
            // The definition name is the member name that ToString gives. A value with no named
            // member becomes its digits, such as "7", and can only match a module definition or
            // tab of that name.
            return GetLocalizedDefaultModuleTabID(portalID, moduleType.ToString(), nullIfNotFound);
        }

        /// <summary>
        /// The tab of the store page a TabID value names: the cart, the checkout, or the pages that
        /// manage orders and returns.
        /// </summary>
        public static int GetLocalizedDefaultModuleTabID(int portalID, int tabID, bool nullIfNotFound = false)
        {
            // Only ShoppingCart and Checkout are mapped, to the definition names "Cart" and
            // "Checkout". Every other value is looked up under its own TabID member name.
            string moduleName;
            switch ((TabID)tabID)
            {
                case SolmeTec.TabID.ShoppingCart: moduleName = ModuleDefinitionNames.Cart; break;
                case SolmeTec.TabID.Checkout: moduleName = ModuleDefinitionNames.Checkout; break;
                // An int outside the TabID members makes ToString return the digits, so a page
                // named by that number would be searched.
                default: moduleName = ((TabID)tabID).ToString(); break;
            }
            return GetLocalizedDefaultModuleTabID(portalID, moduleName, nullIfNotFound);
        }

        /// <summary>
        /// The URL of the current page with the given query parameters; the second collection (the
        /// current query, as the screens pass it) adds the keys the first does not set. A "controlkey"
        /// parameter names the control to open (DNN's ctl).
        /// </summary>
        public static string RouteUrl(NameValueCollection parameters)
        {
            // Passing null as the second collection means only the given parameters reach the URL.
            return RouteUrl(parameters, null);
        }

        /// <summary>
        /// As RouteUrl(parameters), or, when useFriendlyUrl is false, the page URL with the
        /// parameters as a plain query string.
        /// </summary>
        public static string RouteUrl(NameValueCollection parameters, bool useFriendlyUrl)
        {
            // With useFriendlyUrl set, this is the same call as the one-argument form. Otherwise
            // the URL of the current page is built with no parameters, and a plain query is
            // appended to it.
            if (useFriendlyUrl) return RouteUrl(parameters);
            string url = RouteUrl(new NameValueCollection());
            // Keys and values are both URL-encoded here. A "controlkey" entry is not treated
            // specially in this form; it becomes an ordinary query pair.
            string query = string.Join("&", parameters.AllKeys.Select(key => System.Web.HttpUtility.UrlEncode(key) + QueryStringValueDelimiter + System.Web.HttpUtility.UrlEncode(parameters[key])));
            // Joins with "?" or "&" depending on whether the base URL already has a query. For
            // example, {PageAction=1, ProductID=7} appended to "/shop" gives
            // "/shop?PageAction=1&ProductID=7".
            return url + (url.IndexOf('?') < 0 ? "?" : "&") + query;
        }

        /// <summary>
        /// The first collection must not be null, because it is indexed below even when only the
        /// second collection has keys. The same instance passed as both arguments adds every pair
        /// twice, because the second pass still counts as the first collection.
        /// </summary>
        public static string RouteUrl(NameValueCollection parameters, NameValueCollection additionalParameters)
        {
            var pairs = new System.Collections.Generic.List<string>();
            foreach (var collection in new[] { parameters, additionalParameters })
            {
                if (collection == null) continue;
                // From the first collection, every key except controlkey is kept. From the second,
                // a key is kept only when it is non-null, is not "tabid" in any case, and has no
                // non-null value in the first collection. So {ProductID=7, controlkey=Edit} plus
                // {ProductID=3, TabID=55, Page=2} gives ProductID=7 and Page=2.
                foreach (string key in collection.AllKeys)
                    if (!String.Equals(key, "controlkey", StringComparison.OrdinalIgnoreCase)
                        && (collection == parameters || (key != null && parameters[key] == null && !String.Equals(key, "tabid", StringComparison.OrdinalIgnoreCase))))
                        pairs.Add(key + QueryStringValueDelimiter + System.Web.HttpUtility.UrlEncode(collection[key]));
            }

            // Without a current portal or active tab, Null.NullInteger is passed on as the tab.
            var portalSettings = PortalSettings.Current;
            int tabID = portalSettings != null && portalSettings.ActiveTab != null ? portalSettings.ActiveTab.TabID : Null.NullInteger;
            // The controlkey value becomes DNN's control key; an empty string opens the tab's
            // default view.
            return Globals.NavigateURL(tabID, parameters["controlkey"] ?? "", pairs.ToArray());
        }

        /// <summary>
        /// The address of the current portal's cart page (its home page when it has none).
        /// </summary>
        public static string GetCartLink()
        {
            // PortalSettings.Current is used without a null check, so this needs a request that
            // carries portal settings. It uses the lookup form that falls back to the home tab.
            return Globals.NavigateURL(GetLocalizedDefaultModuleTabID(PortalSettings.Current.PortalId, ModuleDefinitionNames.Cart));
        }

        public static string GetCurrentCulture()
        {
            // Gives names such as "en-US". Under the invariant culture the name is empty, and the
            // tab lookup then prefers tabs whose CultureCode is empty.
            return Thread.CurrentThread.CurrentCulture.Name;
        }

        /// <summary>
        /// The portal's default language, the culture localized values fall back to.
        /// </summary>
        public static string GetFallbackCulture()
        {
            var portalSettings = PortalSettings.Current;
            // Falls back to "en-US" when there is no portal context or the portal has no default
            // language.
            return portalSettings != null && !String.IsNullOrEmpty(portalSettings.DefaultLanguage) ? portalSettings.DefaultLanguage : "en-US";
        }

        /// <summary>
        /// The folder of the store's display templates, without a trailing slash.
        /// </summary>
        public static string GetTemplatesFolderPath()
        {
            // Has no trailing slash, so callers add "/" before a file or folder name, for example
            // "/DesktopModules/SolmeTec/Templates/Storefront" + "/Name".
            return FilePaths.ModuleFolder + "Templates/Storefront";
        }

        /// <summary>
        /// The first country the portal's configuration allows.
        /// </summary>
        public static global::Fenrotor.Globalization.Country GetDefaultCountry(int portalID)
        {
            // The portal's allowed countries are read as a list separated by ListNames.Delimiter
            // and taken as ISO alpha-2 codes. A null setting counts as an empty list.
            var allowed = new ConfigurationController().GetCachedConfigurationByPortal(portalID).GeneralCountryAllowed ?? "";
            // Empty entries are removed, so ",US,CA" yields "US". Entries are not trimmed, so in
            // "US, CA" the second code keeps its leading space.
            string code = allowed.Split(new[] { ListNames.Delimiter }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            // Only when no code is configured does the first active country become the default.
            return code != null
                ? global::Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(code)
                : global::Fenrotor.Globalization.Country.GetActiveCountries().FirstOrDefault();
        }

        /// <summary>
        /// The first active subdivision of the country; null without a country or subdivisions.
        /// </summary>
        public static global::Fenrotor.Globalization.Subdivision GetDefaultSubdivision(int portalID, global::Fenrotor.Globalization.Country country)
        {
            // Returns null when no country is given. Otherwise the result is whatever subdivision
            // comes first in the active list for the country's alpha-2 code.
            return country != null ? global::Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(country.IsoAlpha2Code).FirstOrDefault() : null;
        }

        /// <summary>
        /// The value of an enum member as the screens put it in lists and query strings: its name.
        /// </summary>
        public static class EnumTranslator
        {
            /// <summary>
            /// Returns the member name, for example "PaymentPostback". A value with no named member
            /// gives its digits, and a null argument throws a NullReferenceException.
            /// </summary>
            public static string Translate(Enum value)
            {
                return value.ToString();
            }
        }

        public static class PaymentReturnActionTypeTranslator
        {
            /// <summary>
            /// PaymentReturn is 0 and PaymentPostback is 1, so these give "PaymentReturn" and
            /// "PaymentPostback"; any other number gives its digits.
            /// </summary>
            public static string Translate(PaymentReturnActionType value)
            {
                return value.ToString();
            }
        }

        #endregion

		/// <summary>
		/// Action names kept as strings; comparisons against them with == are case-sensitive.
		/// </summary>
		public static class ActionTypes
		{
			public const string Payment = "Payment";
			public const string PaymentTimeout = "PaymentTimeout";
		}

		/// <summary>
		/// The same text as FilePaths.PortalsRootFolder and
		/// FilePaths.UploadedGalleryFilesFolderView.
		/// </summary>
		public static class BaseFilePaths
		{
			public const string Portals = "/Portals/";
		}

		public static class CacheFilePersistenceLevel
		{
			public const string Long = "Long";
		}

		/// <summary>
		/// Each key begins with the namespace, so these entries cannot clash with keys that other
		/// modules put in the shared DNN cache.
		/// </summary>
		public static class CacheKeys
		{
			public const string Configuration = "Fenrotor.Business.Fenrotor.SolmeTec.Configuration";
			public const string DashboardNews = "Fenrotor.Business.Fenrotor.SolmeTec.DashboardNews";
			public const string ProductInventoryCache = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryCache";
			public const string ProductInventoryCacheLoaded = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryCacheLoaded";
			public const string ProductInventoryCacheLoading = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryCacheLoading";
			public const string ProductInventoryIDs = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventoryIDs";
			public const string ProductInventorySummaryByProductVariantDictionary = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventorySummaryByProductVariantDictionary";
			public const string ProductInventorySummaryByWarehouseDictionary = "Fenrotor.Business.Fenrotor.SolmeTec.ProductInventorySummaryByWarehouseDictionary";
		}

		public static class Charsets
		{
			public const string UppercaseAndNumeric = "UppercaseAndNumeric";
		}

		/// <summary>
		/// "True" and "False" are the texts bool.ToString gives, so bool.Parse reads these values
		/// back.
		/// </summary>
		public static class CheckBoxValues
		{
			public const string False = "False";
			public const string True = "True";
		}

		/// <summary>
		/// OnePage is 1 and MultiPage is 2.
		/// </summary>
		public static class CheckoutMode
		{
			public const int MultiPage = 2;
			public const int OnePage = 1;
		}

		/// <summary>
		/// OnePage and SinglePage are both 1, so a comparison cannot tell them apart, and a switch
		/// cannot use both as case labels.
		/// </summary>
		public static class CheckoutPageViewModes
		{
			public const int OnePage = CheckoutMode.OnePage;
			public const int SinglePage = CheckoutMode.OnePage;
			public const int MultiPage = CheckoutMode.MultiPage;
		}

		public static class CheckoutWizardFormItemIndex
		{
			public const string Wizard1 = "Wizard1";
			public const string Wizard2 = "Wizard2";
		}

		public static class CommandAttributeNames
		{
			public const string ProductPartID = "ProductPartID";
		}

		/// <summary>
		/// The names with and without underscores are different strings, so a handler that compares
		/// against one of them will not match the other.
		/// </summary>
		public static class CommandNames
		{
			public const string AddToCart = "AddToCart";
			public const string Add_To_Cart = "Add_To_Cart";
			public const string Add_To_Cart_And_Update_Wish_List = "Add_To_Cart_And_Update_Wish_List";
			public const string BuyNow = "BuyNow";
			public const string Buy_Now = "Buy_Now";
			public const string Buy_Now_With_Amazon = "Buy_Now_With_Amazon";
		}

		public static class CommonPageActions
		{
			/// <summary>
			/// Resolves through PageActions.AddToCart to "1".
			/// </summary>
			public const string DirectAddToCart = PageActions.AddToCart;
			public const string ShowProductDetails = "ShowProductDetails";
		}

		public static class ControlIDs
		{
			public const string SalesOrderMethodForm = "SalesOrderMethodForm";
			// The ids of the page's meta tags in DNN's default page.
			public const string MetaKeywords = "MetaKeywords";
			public const string MetaDescription = "MetaDescription";
			/// <summary>
			/// These aliases hold the same ids as MetaKeywords and MetaDescription, so either name
			/// finds the same control.
			/// </summary>
			public const string HEADER_META_KEYWORDS = MetaKeywords;
			public const string HEADER_META_DESCRIPTION = MetaDescription;
			// Between a session key and the portal id, as the comparison list is kept elsewhere.
			// The container's title labels (plain and heading skins), as the other detail templates name them.
			public const string VARIANT_TITLE = "lblTitle";
			public const string VARIANT_TITLE_H1 = "lblPortletTitle";
			/// <summary>
			/// ViewState keys; each gallery list has a separate key for its current index.
			/// </summary>
			public const string VIEWSTATE_DISPLAY_GALLERIES = "DisplayGalleries";
			public const string VIEWSTATE_DISPLAY_GALLERIES_INDEX = "DisplayGalleriesIndex";
			public const string VIEWSTATE_DETAILED_GALLERIES = "DetailedGalleries";
			public const string VIEWSTATE_DETAILED_GALLERIES_INDEX = "DetailedGalleriesIndex";
		}

		public static class ControlNames
		{
			public const string ProductVariantQuantity = "ProductVariantQuantity";
		}

		public static class CookieKeys
		{
			/// <summary>
			/// Cookie names; a cookie is read back only under exactly the name it was written with.
			/// </summary>
			public const string AffiliateID = "AffiliateID";
			public const string MessageSuccess = "MessageSuccess";
			public const string ProductQuantityDisplayOrders = "ProductQuantityDisplayOrders";
		}

		/// <summary>
		/// ISO 3166 alpha-3 codes for Hong Kong and Japan, which differ from the alpha-2 codes used
		/// by GetDefaultCountry.
		/// </summary>
		public static class CountryIsoAlpha3Codes
		{
			public const string HKG = "HKG";
			public const string JPN = "JPN";
		}

		public static class CssClassNames
		{
			public const string PriceText = "PriceText";
		}

		/// <summary>
		/// Each value equals its member name; as column names they must match the columns of the
		/// DataTables they are used with.
		/// </summary>
		public static class DataColumnNames
		{
			public const string DynamicFormResult = "DynamicFormResult";
			public const string ImageUrl = "ImageUrl";
			public const string ImageWidth = "ImageWidth";
			public const string ItemQuantity = "ItemQuantity";
			public const string ProductImageAlternateText = "ProductImageAlternateText";
			public const string ProductName = "ProductName";
			public const string ProductUrl = "ProductUrl";
			public const string SalesOrderDetailID = "SalesOrderDetailID";
			public const string SalesOrderDetailKit = "SalesOrderDetailKit";
			public const string SalesOrderDetailPrice = "SalesOrderDetailPrice";
			public const string SalesOrderDetailUnitAmount = "SalesOrderDetailUnitAmount";
			public const string ShowImage = "ShowImage";
			public const string ShowZoomButton = "ShowZoomButton";
			public const string UserPaymentAddress = "UserPaymentAddress";
			public const string UserPaymentID = "UserPaymentID";
			public const string UserPaymentMethod = "UserPaymentMethod";
			public const string ZoomUrl = "ZoomUrl";
		}

		/// <summary>
		/// ProductVariantNameSortByName is the same text as ProductVariantName, so sorting by name
		/// uses the name column itself.
		/// </summary>
		public static class DataColumns
		{
			public const string DataTable = "DataTable";
			public const string EventDate = "EventDate";
			public const string EventLocation = "EventLocation";
			public const string IsProductVariantGalleryExists = "IsProductVariantGalleryExists";
			public const string Name = "Name";
			public const string ProductName = "ProductName";
			public const string ProductVariantAttributes = "ProductVariantAttributes";
			public const string ProductVariantDescription = "ProductVariantDescription";
			public const string ProductVariantDesiredQuantity = "ProductVariantDesiredQuantity";
			public const string ProductVariantDetailUrl = "ProductVariantDetailUrl";
			public const string ProductVariantFormattedPrice = "ProductVariantFormattedPrice";
			public const string ProductVariantFormattedRecurringBillingPeriod = "ProductVariantFormattedRecurringBillingPeriod";
			public const string ProductVariantFormattedRetailPrice = "ProductVariantFormattedRetailPrice";
			public const string ProductVariantFormattedSalesIntervalType = "ProductVariantFormattedSalesIntervalType";
			public const string ProductVariantGalleryAlternateText = "ProductVariantGalleryAlternateText";
			public const string ProductVariantGalleryUrl = "ProductVariantGalleryUrl";
			public const string ProductVariantGalleryWidth = "ProductVariantGalleryWidth";
			public const string ProductVariantID = "ProductVariantID";
			public const string ProductVariantIsAddToCartVisible = "ProductVariantIsAddToCartVisible";
			public const string ProductVariantIsBuyNowVisible = "ProductVariantIsBuyNowVisible";
			public const string ProductVariantIsInStock = "ProductVariantIsInStock";
			public const string ProductVariantIsOnSale = "ProductVariantIsOnSale";
			public const string ProductVariantIsQuantityBetweenMinMaxOrEqualsMin = "ProductVariantIsQuantityBetweenMinMaxOrEqualsMin";
			public const string ProductVariantIsShowAddToCart = "ProductVariantIsShowAddToCart";
			public const string ProductVariantIsShowBuyNow = "ProductVariantIsShowBuyNow";
			public const string ProductVariantIsShowMSRP = "ProductVariantIsShowMSRP";
			public const string ProductVariantIsShowPrice = "ProductVariantIsShowPrice";
			public const string ProductVariantMaxQuantity = "ProductVariantMaxQuantity";
			public const string ProductVariantMinQuantity = "ProductVariantMinQuantity";
			public const string ProductVariantName = "ProductVariantName";
			public const string ProductVariantNameSortByName = ProductVariantName;
			public const string ProductVariantOverallRating = "ProductVariantOverallRating";
			public const string ProductVariantPercentSavings = "ProductVariantPercentSavings";
			public const string ProductVariantPrice = "ProductVariantPrice";
			public const string ProductVariantQuantityDefault = "ProductVariantQuantityDefault";
			public const string ProductVariantRetailPrice = "ProductVariantRetailPrice";
			public const string ProductVariantSalesIntervalType = "ProductVariantSalesIntervalType";
			public const string ProductVariantSavings = "ProductVariantSavings";
			public const string ProductVariantShowRating = "ProductVariantShowRating";
			public const string Registrants = "Registrants";
			public const string ShowRating = "ShowRating";
			public const string SortDirection = "SortDirection";
			public const string SortExpression = "SortExpression";
			public const string WishList = "WishList";
			public const string WishListDetailID = "WishListDetailID";
			public const string WishListDetailQuantityPurchased = "WishListDetailQuantityPurchased";
		}

		/// <summary>
		/// Field names for data binding; each value equals its member name, so a rename must keep
		/// the text in step with the templates that bind to it.
		/// </summary>
		public static class DataFieldNames
		{
			public const string AddToCartUrlText = "AddToCartUrlText";
			public const string AllowAddToCart = "AllowAddToCart";
			public const string AllowBuyNow = "AllowBuyNow";
			public const string AllowInternetOrder = "AllowInternetOrder";
			public const string AllowQuantitySelection = "AllowQuantitySelection";
			public const string BuyNowUrlText = "BuyNowUrlText";
			public const string DefaultQuantity = "DefaultQuantity";
			public const string EventDate = "EventDate";
			public const string EventLocation = "EventLocation";
			public const string GridViewSortDirection = "GridViewSortDirection";
			public const string MSRPText = "MSRPText";
			public const string MaxOrderQuantity = "MaxOrderQuantity";
			public const string MinOrderQuantity = "MinOrderQuantity";
			public const string NumberOfOrderedWishes = "NumberOfOrderedWishes";
			public const string NumberOfWishes = "NumberOfWishes";
			public const string PercentSavings = "PercentSavings";
			public const string Price = "Price";
			public const string PriceActionType = "PriceActionType";
			public const string PriceDescription = "PriceDescription";
			public const string PriceFormatted = "PriceFormatted";
			public const string PricePlus = "PricePlus";
			public const string PriceText = "PriceText";
			public const string PriceWithTaxText = "PriceWithTaxText";
			public const string ProductAllowProductReview = "ProductAllowProductReview";
			public const string ProductAlternateTextImage = "ProductAlternateTextImage";
			public const string ProductDetailUrl = "ProductDetailUrl";
			public const string ProductDisplayOrder = "ProductDisplayOrder";
			public const string ProductImage = "ProductImage";
			public const string ProductImageThumbnailAlternateText = "ProductImageThumbnailAlternateText";
			public const string ProductImageThumbnailUrl = "ProductImageThumbnailUrl";
			public const string ProductImageThumbnailWidth = "ProductImageThumbnailWidth";
			public const string ProductName = "ProductName";
			public const string ProductOverallRating = "ProductOverallRating";
			public const string ProductReviewByWhom = "ProductReviewByWhom";
			public const string ProductReviewComment = "ProductReviewComment";
			public const string ProductReviewDate = "ProductReviewDate";
			public const string ProductReviewRating = "ProductReviewRating";
			public const string ProductReviewRatingGreaterThanZero = "ProductReviewRatingGreaterThanZero";
			public const string ProductReviewTitle = "ProductReviewTitle";
			public const string ProductSku = "ProductSku";
			public const string ProductSummary = "ProductSummary";
			public const string ProductTeaserUrl = "ProductTeaserUrl";
			public const string ProductThumbnailImageThere = "ProductThumbnailImageThere";
			public const string ProductUrl = "ProductUrl";
			public const string ProductVariantID = "ProductVariantID";
			public const string ProductVariantName = "ProductVariantName";
			public const string Quantity = "Quantity";
			public const string RecurringInterval = "RecurringInterval";
			public const string RecurringIntervalType = "RecurringIntervalType";
			public const string RegistrantName = "RegistrantName";
			public const string SavingsText = "SavingsText";
			public const string ShowAddToCart = "ShowAddToCart";
			public const string ShowBuyNow = "ShowBuyNow";
			public const string ShowPercentSavings = "ShowPercentSavings";
			public const string ShowPriceCallForPricing = "ShowPriceCallForPricing";
			public const string ShowPriceMSRP = "ShowPriceMSRP";
			public const string ShowPriceRecurring = "ShowPriceRecurring";
			public const string ShowPriceSavings = "ShowPriceSavings";
			public const string ShowPriceSavingsText = "ShowPriceSavingsText";
			public const string ShowPriceText = "ShowPriceText";
			public const string ShowPriceWithheldText = "ShowPriceWithheldText";
			public const string ShowProductImageThumbnail = "ShowProductImageThumbnail";
			public const string ShowProductOverallRating = "ShowProductOverallRating";
			public const string ShowProductSummary = "ShowProductSummary";
			public const string ShowQuantity = "ShowQuantity";
			public const string SortExpression = "SortExpression";
			public const string StrikeoutPriceFormatted = "StrikeoutPriceFormatted";
			public const string StrikeoutPriceGreaterThanZero = "StrikeoutPriceGreaterThanZero";
			public const string StrikeoutPricePlus = "StrikeoutPricePlus";
			public const string VariantSku = "VariantSku";
			public const string WishListDataTable = "WishListDataTable";
			public const string WishListDetailID = "WishListDetailID";
			public const string WishListName = "WishListName";
			public const string WishListUrl = "WishListUrl";
			public const string WithheldPriceText = "WithheldPriceText";
			public const string WithheldSavingsText = "WithheldSavingsText";
		}

		public static class DataFormatStrings
		{
			/// <summary>
			/// The GUID "D" format: 32 hex digits in 8-4-4-4-12 groups separated by hyphens, with
			/// no braces.
			/// </summary>
			public const string UniversallyUniqueIdentifier = "D";
		}

		public static class DataKeys
		{
			public const string ProductVariantGroupFieldType = "ProductVariantGroupFieldType";
			public const string ProductVariantGroupID = "ProductVariantGroupID";
		}

		/// <summary>
		/// Column names of DataTables; SalesOrderDetailID and SalesOrderDetailPrice hold the same
		/// text as the DataColumnNames members of those names.
		/// </summary>
		public static class DataTableColumnNames
		{
			public const string AttributesCount = "AttributesCount";
			public const string HelpText = "HelpText";
			public const string Label = "Label";
			public const string ProductAttributeDefinitionID = "ProductAttributeDefinitionID";
			public const string ProductID = "ProductID";
			public const string SalesOrderDetailID = "SalesOrderDetailID";
			public const string SalesOrderDetailPrice = "SalesOrderDetailPrice";
			public const string SalesOrderDetailProductName = "SalesOrderDetailProductName";
			public const string SalesOrderDetailQuantity = "SalesOrderDetailQuantity";
			public const string SalesOrderDetailSku = "SalesOrderDetailSku";
			public const string SalesOrderDetailTotal = "SalesOrderDetailTotal";
			public const string SalesOrderDetailUrl = "SalesOrderDetailUrl";
		}

		public static class DatabaseColumns
		{
			/// <summary>
			/// Column names of a product variant group row.
			/// </summary>
			public static class ProductVariantGroup
			{
				public const string FieldType = "FieldType";
				public const string HelpText = "HelpText";
				public const string Name = "Name";
				public const string ProductVariantGroupID = "ProductVariantGroupID";
			}
		}

		/// <summary>
		/// Dictionary keys; Unspecified, below, is a single underscore.
		/// </summary>
		public static class DefaultDictionaryKeys
		{
			public const string Billing = "Billing";
			public const string PurchaseOrder = "PurchaseOrder";
			public const string ShoppingList = "ShoppingList";
			// Checkout Standard11 keeps its transaction token under this key and reads it back under "_".
			public const string Unspecified = "_";
		}

		public static class DesktopModuleNames
		{
			/// <summary>
			/// ProductDetail here is a fully qualified desktop module name, while ManageProduct is
			/// a plain name.
			/// </summary>
			public const string ProductDetail = "Fenrotor.Dnn.SolmeTec.ProductDetail";
			public const string ManageProduct = "ManageProduct";
		}

		/// <summary>
		/// The sort names; each is a distinct string, so unknown text matches none of them.
		/// </summary>
		public static class DisplayOrderSorts
		{
			public const string Alphabetical = "Alphabetical";
			public const string AlphabeticalReverse = "AlphabeticalReverse";
			public const string Featured = "Featured";
			public const string Newest = "Newest";
			public const string Oldest = "Oldest";
			public const string PriceHighest = "PriceHighest";
			public const string PriceLowest = "PriceLowest";
			public const string RatingHighest = "RatingHighest";
			public const string RatingLowest = "RatingLowest";
		}

		public static class DynamicFormResult
		{
			public static class XmlNames
			{
				public const string DynamicFormResult = "DynamicFormResult";
			}
		}

		/// <summary>
		/// The names of tags and attributes in dynamic form markup.
		/// </summary>
		public static class DynamicForms
		{
			public static class Attributes
			{
				public const string Name = "Name";
			}

			public static class Tags
			{
				public const string Fenrotor_DynamicForms_DynamicForm_CartDetail = "Fenrotor_DynamicForms_DynamicForm_CartDetail";
				public const string Fenrotor_DynamicForms_DynamicForm_CheckoutForm = "Fenrotor_DynamicForms_DynamicForm_CheckoutForm";
				public const string Fenrotor_DynamicForms_DynamicForm_Field_Value = "Fenrotor_DynamicForms_DynamicForm_Field_Value";
				public const string Fenrotor_DynamicForms_DynamicForm_OrderDetail = "Fenrotor_DynamicForms_DynamicForm_OrderDetail";
				public const string Fenrotor_DynamicForms_DynamicForm_OrderForm = "Fenrotor_DynamicForms_DynamicForm_OrderForm";
				public const string Quantity = "Quantity";
				public const string Text = "Text";
				public const string Value = "Value";
				public const string Weight = "Weight";
			}
		}

		/// <summary>
		/// Single-letter node and attribute names, kept exactly as written.
		/// </summary>
		public static class DynamicFormsEntry
		{
			public static class AttributeNames
			{
				public const string x = "x";
			}

			public static class NodeNames
			{
				public const string F = "F";
			}
		}

		public static class EmailDefinition
		{
			public const string OrderReceipt = "OrderReceipt";
		}


		public static class Enums
		{
			public static class PriceDisplayMode
			{
				/// <summary>
				/// The int of Configuration.PriceDisplayMode.AmountIncludesTax, so it can be
				/// compared with an int configuration value without a cast.
				/// </summary>
				public const int WithTaxes = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
			}
		}

		public static class ExecutionActionNames
		{
			public const string NotifyPaymentGateway = "NotifyPaymentGateway";
		}

		public static class FilePages
		{
			public const string Callback = "Callback";
		}

		/// <summary>
		/// Several members hold their own names as text, such as FormsFolder = "FormsFolder",
		/// rather than a path.
		/// </summary>
		public static class FilePaths
		{
			public const string DynamicFormFiles = "DynamicFormFiles";
			public const string EqualSymbol = "=";
			public const string FormTemplateFile = "FormTemplateFile";
			public const string FormsFolder = "FormsFolder";
			public const string ForwardSlash = "/";
			public const string GalleryResource = "Gallery";
			public const string GalleryRoot = "Gallery/";
			/// <summary>
			/// GlobalSharedResourceFile, LocalResourceFile and LocalSharedResourceFile all name the
			/// same resx path.
			/// </summary>
			public const string GlobalSharedResourceFile = "/DesktopModules/SolmeTec/App_LocalResources/SharedResources.resx";
			public const string LocalPaymentMethodTypeResourceFile = "LocalPaymentMethodTypeResourceFile";
			public const string LocalRecurringIntervalTypeResourceFile = "LocalRecurringIntervalTypeResourceFile";
			public const string LocalRecurringSalesOrderStatusTypeResourceFile = "LocalRecurringSalesOrderStatusTypeResourceFile";
			public const string LocalResourceFile = "/DesktopModules/SolmeTec/App_LocalResources/SharedResources.resx";
			public const string LocalSharedResourceFile = "/DesktopModules/SolmeTec/App_LocalResources/SharedResources.resx";
			public const string LocalTemplateResourceFile = "LocalTemplateResourceFile";
			public const string LocalWishListTypeResourceFile = "LocalWishListTypeResourceFile";
			/// <summary>
			/// Has a leading and a trailing slash; the path constants of Global above are built
			/// from it.
			/// </summary>
			public const string ModuleFolder = "/DesktopModules/SolmeTec/";

			/// <summary>
			/// The folder, under the module folder, that files posted through a portal's checkout form are saved in.
			/// </summary>
			public static string DynamicFormTemplateFolderFileName(int portalID)
			{
				// For portal 0 this gives "AppData/Portals/0/DynamicFormFiles/". The result has no
				// leading slash, so it is relative to whatever it is appended to; a portal id of
				// -1 becomes "Portals/-1/".
				return "AppData/Portals/" + portalID + "/" + DynamicFormFiles + "/";
			}

			public const string Next = "Next";
			public const string PaymentNotifyLoader = "PaymentNotifyLoader";
			public const string PortalImagesDefaultFolder = "PortalImagesDefaultFolder";
			public const string PortalsRootFolder = "/Portals/";
			public const string Previous = "Previous";
			public const string ProductImagesFolder = "Gallery/";
			public const string ProductNameSeparator = "ProductNameSeparator";
			public const string ProductPortalDatabaseBackupFolder = "ProductPortalDatabaseBackupFolder";
			public const string RootFolder = "/";
			public const string Semicolon = ";";
			public const string StorefrontOrderFolder = "StorefrontOrderFolder";
			public const string UploadFilesURL = "UploadFilesURL";
			/// <summary>
			/// The same text as PortalsRootFolder. Joined with the fragment below and a portal
			/// folder, it forms a gallery path such as "/Portals/" + "0" + "/Gallery/".
			/// </summary>
			public const string UploadedGalleryFilesFolderView = "/Portals/";
			public const string UploadedGalleryFilesFolderView_ConcatFragment = "/Gallery/";

			public static class Jquery
			{
				public const string JqZoomScript = "JqZoomScript";
				public const string JqZoomStyleSheet = "JqZoomStyleSheet";
			}
		}

		public static class FolderNames
		{
			/// <summary>
			/// Gallery feeds GalleryFolderPathSuffix above.
			/// </summary>
			public const string Gallery = "Gallery";
			public const string Store = "Store";
		}

		public static class FormNames
		{
			public const string Auto = "Auto";
		}

		public static class GeneralValues
		{
			/// <summary>
			/// These take SalesOrderMethod's "0" (payment) and "1" (purchase order).
			/// </summary>
			public const string SalesOrderMethodsTypePaymentValue = SalesOrderMethod.Payment;
			public const string SalesOrderMethodsTypePostPaymentValue = SalesOrderMethod.PurchaseOrder;
		}

		public static class HttpMethodType
		{
			public const string Modal = "Modal";
		}

		public static class ListNames
		{
			public const string Country = "Country";
			/// <summary>
			/// The separator GetDefaultCountry splits the allowed-country list with.
			/// </summary>
			public const string Delimiter = ",";
			public const string Region = "Region";
			public const string Subdivision = "Subdivision";
		}

		/// <summary>
		/// Each value equals its member name, which lets the same text serve as a localization key.
		/// </summary>
		public static class LocalizedStrings
		{
			public const string ActionActive = "ActionActive";
			public const string AvgPrice = "AvgPrice";
			public const string CheckoutSalesOrderMethod_Cart = "CheckoutSalesOrderMethod_Cart";
			public const string CheckoutSalesOrderMethod_Order = "CheckoutSalesOrderMethod_Order";
			public const string ClosingParenthesis = "ClosingParenthesis";
			public const string Currency = "Currency";
			public const string CurrentPrice_Text = "CurrentPrice_Text";
			public const string EmailBody_ProductReviewNotificationAddition = "EmailBody_ProductReviewNotificationAddition";
			public const string EmailBody_ProductReviewNotificationHeader = "EmailBody_ProductReviewNotificationHeader";
			public const string EmailField_ProductID = "EmailField_ProductID";
			public const string EmailField_ProductName = "EmailField_ProductName";
			public const string EmailField_ProductReviewApproved = "EmailField_ProductReviewApproved";
			public const string EmailField_ProductReviewComment = "EmailField_ProductReviewComment";
			public const string EmailField_ProductReviewLink = "EmailField_ProductReviewLink";
			public const string EmailField_ProductReviewRating = "EmailField_ProductReviewRating";
			public const string EmailField_ProductReviewTitle = "EmailField_ProductReviewTitle";
			public const string EmailSubject_ProductReviewNotificationAddition = "EmailSubject_ProductReviewNotificationAddition";
			public const string ErrorSubmitting = "ErrorSubmitting";
			public const string False = "False";
			public const string Format_AttributeNameSuffix = "Format_AttributeNameSuffix";
			public const string Format_DateTime = "Format_DateTime";
			public const string Format_PageMetaDescription = "Format_PageMetaDescription";
			public const string Format_PageMetaKeywords = "Format_PageMetaKeywords";
			public const string Format_PageTitle = "Format_PageTitle";
			public const string Format_RecurringInterval = "Format_RecurringInterval";
			public const string Message_AddToCartFromProductDetailOnly = "Message_AddToCartFromProductDetailOnly";
			public const string Message_AddressValidationInvalid = "Message_AddressValidationInvalid";
			public const string Message_BusinessTaxNumberInvalid = "Message_BusinessTaxNumberInvalid";
			public const string Message_ConfirmDelete = "Message_ConfirmDelete";
			public const string Message_CreditCardInvalid = "Message_CreditCardInvalid";
			public const string Message_CreditCardNumberInvalid = "Message_CreditCardNumberInvalid";
			public const string Message_Default = "Message_Default";
			public const string Message_CountryNotAllowed = "Message_CountryNotAllowed";
			public const string Message_EmailAlreadyInUse = "Message_EmailAlreadyInUse";
			public const string Message_InvalidAccountName = "Message_InvalidAccountName";
			public const string Message_InvalidCreditCard = "Message_InvalidCreditCard";
			public const string Message_InvalidRequest = "Message_InvalidRequest";
			public const string Message_MissingUser = "Message_MissingUser";
			public const string Message_NoAvailableRights = "Message_NoAvailableRights";
			public const string Message_NotApplicable = "Message_NotApplicable";
			public const string Message_PaymentDeclined = "Message_PaymentDeclined";
			public const string Message_PaymentMethodRemovalDenied = "Message_PaymentMethodRemovalDenied";
			public const string Message_PaymentMethodsUndefined = "Message_PaymentMethodsUndefined";
			public const string Message_ProductNotAvailable = "Message_ProductNotAvailable";
			public const string Message_ProductReviewAdded = "Message_ProductReviewAdded";
			public const string Message_ProductReviewAlreadyExist = "Message_ProductReviewAlreadyExist";
			public const string Message_ProductSoldOut = "Message_ProductSoldOut";
			public const string Message_SalesOrderProcessingError = "Message_SalesOrderProcessingError";
			public const string Message_SavedSuccess = "Message_SavedSuccess";
			public const string Message_ShippingMethodsUndefined = "Message_ShippingMethodsUndefined";
			public const string Message_TransactionInvalid = "Message_TransactionInvalid";
			public const string Message_UserNotFound = "Message_UserNotFound";
			public const string Message_CurrentUserUndefined = "Message_CurrentUserUndefined";
			public const string OpeningParenthesis = "OpeningParenthesis";
			public const string SalesPriceText = "SalesPriceText";
			public const string True = "True";
			public const string WebForms_Pagination_NextPage = "WebForms_Pagination_NextPage";
			public const string WebForms_Pagination_PreviousPage = "WebForms_Pagination_PreviousPage";
		}

		public static class MailFormatType
		{
			public const string Html = "Html";
		}

		public static class ModuleDefinitionNames
		{
			public const string Administration = "Administration";
			/// <summary>
			/// Cart and Checkout are the definition names the tab lookup maps the ShoppingCart and
			/// Checkout TabID values to.
			/// </summary>
			public const string Cart = "Cart";
			public const string Category = "Category";
			public const string Checkout = "Checkout";
			public const string Confirmation = "Confirmation";
			public const string ManageWishList = "ManageWishList";
			public const string ProductComparison = "ProductComparison";
			public const string ProductDetail = "ProductDetail";
			public const string ProductFilter = "ProductFilter";
			public const string ProductList = "ProductList";
			public const string WishList = "WishList";
		}

		public static class ModuleSettingKeys
		{
			/// <summary>
			/// Module setting keys; each value equals its member name.
			/// </summary>
			public const string CartSummaryDisplayTemplate = "CartSummaryDisplayTemplate";
			public const string DefaultControl = "DefaultControl";
			public const string DistributorDisplayTemplate = "DistributorDisplayTemplate";
			public const string ManufacturerDisplayTemplate = "ManufacturerDisplayTemplate";
			public const string OperationMode = "OperationMode";
			public const string ProductComparisonDisplayTemplate = "ProductComparisonDisplayTemplate";
			public const string ProductDetailDisplayTemplate = "ProductDetailDisplayTemplate";
			public const string ProductFilterDisplayTemplate = "ProductFilterDisplayTemplate";
			public const string ProductListDisplayTemplate = "ProductListDisplayTemplate";
			public const string ProductSearchDisplayTemplate = "ProductSearchDisplayTemplate";
			public const string ProductShowcaseCustomCategoryIDList = "ProductShowcaseCustomCategoryIDList";
			public const string ProductShowcaseCustomProductIDList = "ProductShowcaseCustomProductIDList";
			public const string ProductShowcaseDisplayEffect = "ProductShowcaseDisplayEffect";
			public const string ProductShowcaseDisplayTemplate = "ProductShowcaseDisplayTemplate";
			public const string ProductShowcaseFrameDuration = "ProductShowcaseFrameDuration";
			public const string ProductShowcaseHeight = "ProductShowcaseHeight";
			public const string ProductShowcaseMaxItems = "ProductShowcaseMaxItems";
			public const string ProductShowcaseScrollDirection = "ProductShowcaseScrollDirection";
			public const string ProductShowcaseScrollDuration = "ProductShowcaseScrollDuration";
			public const string ProductShowcaseShowcaseMode = "ProductShowcaseShowcaseMode";
			public const string ProductShowcaseVisibleMaxItems = "ProductShowcaseVisibleMaxItems";
			public const string ProductShowcaseWidth = "ProductShowcaseWidth";
			public const string ProductShowcaseWrapFrames = "ProductShowcaseWrapFrames";
			public const string QuickOrderDisplayTemplate = "QuickOrderDisplayTemplate";
			public const string WishListDisplayTemplate = "WishListDisplayTemplate";
		}

		public static class NavigateUrlOptions
		{
			public const string LastViewedProductDetail = "LastViewedProductDetail";
			public const string LastViewedProductListPage = "LastViewedProductListPage";
		}

		public static class NumberRange
		{
			/// <summary>
			/// The text of int.MaxValue, 2147483647, for use where a number is needed as a string.
			/// </summary>
			public const string Integer32Max = "2147483647";
		}

		public static class PageActionKeys
		{
			public const string AddToCart = "AddToCart";
			public const string ViewProduct = "ViewProduct";
		}

		public static class PageActionValues
		{
			/// <summary>
			/// Resolve through PageActions to "1" and "2".
			/// </summary>
			public const string AddToCart = PageActions.AddToCart;
			public const string BuyNow = PageActions.BuyNow;
		}

		/// <summary>The PageAction query-string values; the product page's Page_Load acts on "1" (add to
		/// cart), "2" (add and go to checkout) and "3" (add to a wish list), as PageAction numbers them.
		/// The others only show the page.</summary>
		public static class PageActions
		{
			/// <summary>
			/// AddItem, AddToCart and AddToCartFromProductDetail are all "1", and BuyNow and
			/// BuyNowFromProductDetail are both "2". The remaining members are words.
			/// </summary>
			public const string AddItem = "1";
			public const string AddToCart = "1";
			public const string AddToCartFromProductDetail = "1";
			public const string AddToWishList = "3";
			public const string BuyNow = "2";
			public const string BuyNowFromProductDetail = "2";
			public const string Configure = "Configure";
			public const string Edit = "Edit";
			public const string QuickView = "QuickView";
			public const string SigninRedirectToAddToWishList = "SigninRedirectToAddToWishList";
			public const string ViewCart = "ViewCart";
		}

		public static class PageTargetNames
		{
			public const string ProductReview = "ProductReview";
		}


		public static class PageViewModes
		{
			/// <summary>
			/// View mode names compared as text.
			/// </summary>
			public const string Gallery = "Gallery";
			public const string List = "List";
		}

		public static class ParameterKeys
		{
			/// <summary>
			/// Keys of a parameter dictionary; each value equals its member name.
			/// </summary>
			public const string PortalID = "PortalID";
			public const string RequestUserHostAddress = "RequestUserHostAddress";
			public const string SalesOrder = "SalesOrder";
			public const string SalesPayment = "SalesPayment";
			public const string User = "User";
		}

		public static class ParameterValues
		{
			/// <summary>
			/// Parameter values that choose between the checkout display and the receipt display.
			/// </summary>
			public const string DisplayCheckout = "DisplayCheckout";
			public const string DisplayReceipt = "DisplayReceipt";
		}

		public static class Paths
		{
			public const string DnnSlider = "DnnSlider";
			public const string JScriptDnnSliderInitialize = "JScriptDnnSliderInitialize";
			public const string jQueryCookie = "jQueryCookie";
		}

		public static class PaymentGatewayPaymentTargets
		{
			public const string Current = "Current";
		}

		/// <summary>
		/// Gateway answers as kept in SalesPayment.PaymentGatewayResponseCode: Act is a payment
		/// waiting on the customer (redirect or form post), NotSupported the network/unsupported code.
		/// </summary>
		public enum PaymentGatewayResponseCodes
		{
			/// <summary>
			/// The first three members take their values from PaymentGatewayResponseCodeType, so a
			/// cast between the two enums keeps their meaning.
			/// </summary>
			Act = PaymentGatewayResponseCodeType.Pending,
			Declined = PaymentGatewayResponseCodeType.Declined,
			Error = PaymentGatewayResponseCodeType.Error,
			NotSupported = 300
		}


		public static class PaymentMethods
		{
			public const int Check = (int)PaymentMethodType.Check;
			public const int Voucher = (int)PaymentMethodType.Voucher;
			// Reward points redeemed at checkout are stored as payment method 16 (Checkout/Standard24, 25).
			public const int Points = 16;
		}

		public static class PaymentOrigin
		{
			/// <summary>
			/// Customer, Order and Online are all 1, so they compare equal. InStore comes from
			/// SalesPaymentOriginType.Local and is 3.
			/// </summary>
			public const int Customer = 1;
			public const int Order = Customer;
			public const int Online = Customer;
			public const int InStore = SalesPaymentOriginType.Local;
		}

		public enum PaymentReturnActionType
		{
			/// <summary>
			/// Has no explicit values, so PaymentReturn is 0 and PaymentPostback is 1.
			/// </summary>
			PaymentReturn,
			PaymentPostback
		}



		public static class PaymentReturnActions
		{
			/// <summary>
			/// These are capitalized, unlike QueryStringActionValues below. An ordinary string
			/// comparison treats "Cancel" and "cancel" as different values.
			/// </summary>
			public const string Cancel = "Cancel";
			public const string Redirect = "Redirect";
			public const string Return = "Return";
			public const string VPOS = "VPOS";
		}

		public static class Portal
		{
			public const string USA = "USA";
		}

		public static class PriceActionTypes
		{
			public const string String = "String";
		}

		/// <summary>
		/// GeneralPriceDisplayMode values under the names Checkout/Standard13 reads them by: ISIP, the
		/// prices shown with their tax.
		/// </summary>
		public enum ProductStorePriceDisplayMode
		{
			/// <summary>
			/// Holds the same number as Enums.PriceDisplayMode.WithTaxes and
			/// PriceDisplayModes.AllPricesIncludeTax.
			/// </summary>
			ISIP = (int)Configuration.PriceDisplayMode.AmountIncludesTax
		}

		public static class PriceDisplayModes
		{
			/// <summary>
			/// Both and TaxIncluded are aliases, so all three members here hold the same number.
			/// </summary>
			public const int AllPricesIncludeTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
			public const int Both = AllPricesIncludeTax;
			public const int TaxIncluded = AllPricesIncludeTax;
		}

		public static class ProductAttributeType
		{
			/// <summary>
			/// Selection is 1 through String at 5. Text is an alias of String (5) and Option an
			/// alias of Selection (1).
			/// </summary>
			public const int Selection = 1;
			public const int Boolean = 2;
			public const int Integer = 3;
			public const int Decimal = 4;
			public const int String = 5;
			public const int Text = String;
			public const int Option = Selection;
		}

		public static class ProductComponentTypes
		{
			public const int Cumulative = 1;
		}

		public static class ProductInventoryEmptyBehaviors
		{
			public const int OutOfStock = 1;
		}

		public static class ProductInventoryUnitTypes
		{
			public const int Regular = 1;
		}

		// The payment return actions Checkout Standard11 puts in its return and cancel addresses.
		public static class QueryStringActionValues
		{
			/// <summary>
			/// Lowercase, and the return value is "success", not "Return".
			/// </summary>
			public const string Cancel = "cancel";
			public const string Return = "success";
		}

		public static class QueryStringKeys
		{
			// The option selection keys (lower case) a product page drops when it links to another variant.
			public const string AdditionalCategoryQueryKey = "id";
			public const string SelectionModifierQueryKey = "p11_pvoid";
			public const string BookingStartDate = "BookingStartDate";
			public const string BookingStopDate = "BookingStopDate";
			public const string CacheLevel = "CacheLevel";
			public const string CategoryID = "CategoryID";
			public const string DistributorID = "DistributorID";
			public const string DynamicFormResult = "DynamicFormResult";
			public const string EntityType = "EntityType";
			public const string ManufacturerID = "ManufacturerID";
			public const string MediaFile = "MediaFile";
			public const string ModuleID = "ModuleID";
			/// <summary>
			/// These two keys are lowercase, unlike the other keys of this class; a case-sensitive
			/// lookup must use them exactly as written.
			/// </summary>
			public const string MetaDescription = "description";
			public const string MetaKeywords = "keywords";
			public const string Name = "Name";
			public const string Page = "Page";
			public const string ProductUrlName = "ProductUrlName";
			public const string UrlName = "UrlName";
			public const string PageAction = "PageAction";
			public const string PageMode = "PageMode";
			public const string PageTarget = "PageTarget";
			public const string PageViewDisplayOrder = "PageViewDisplayOrder";
			public const string PageViewMode = "PageViewMode";
			public const string PageViewNumber = "PageViewNumber";
			public const string PageViewSize = "PageViewSize";
			public const string PaymentGateway = "PaymentGateway";
			public const string PaymentReturnAction = "PaymentReturnAction";
			public const string PortalID = "PortalID";
			public const string ProductFilter = "ProductFilter";
			public const string ProductGUID = "ProductGUID";
			public const string ProductID = "ProductID";
			public const string ProductPartIDs = "ProductPartIDs";
			public const string ProductPartQuantities = "ProductPartQuantities";
			public const string ProductPartSelections = "ProductPartSelections";
			public const string ProductPromotionGUID = "ProductPromotionGUID";
			public const string ProductReviewActionGUID = "ProductReviewActionGUID";
			public const string ProductReviewGUID = "ProductReviewGUID";
			public const string ProductReviewID = "ProductReviewID";
			public const string ProductReviewPageViewIndex = "ProductReviewPageViewIndex";
			public const string ProductReviewSortDirection = "ProductReviewSortDirection";
			public const string ProductReviewSortExpression = "ProductReviewSortExpression";
			public const string ProductURL = "ProductURL";
			public const string ProductVariantID = "ProductVariantID";
			public const string ProductVariantQuantity = "ProductVariantQuantity";
			public const string QueryStringValueSeparator = "QueryStringValueSeparator";
			public const string RecurringOrderGUID = "RecurringOrderGUID";
			public const string RecurringSalesOrderID = "RecurringSalesOrderID";
			public const string RecurringSalesOrderPageViewIndex = "RecurringSalesOrderPageViewIndex";
			public const string RecurringSalesOrderSortDirection = "RecurringSalesOrderSortDirection";
			public const string RecurringSalesOrderSortExpression = "RecurringSalesOrderSortExpression";
			public const string ResetCart = "ResetCart";
			public const string ReturnUrl = "ReturnUrl";
			public const string SalesOrderGUID = "SalesOrderGUID";
			public const string SearchCpn = "SearchCpn";
			public const string SearchQuery = "SearchQuery";
			public const string SearchRecurringSalesOrderStatus = "SearchRecurringSalesOrderStatus";
			public const string SearchSalesOrderSalesPaymentStatus = "SearchSalesOrderSalesPaymentStatus";
			public const string SearchSalesOrderShippingStatus = "SearchSalesOrderShippingStatus";
			public const string SearchSalesOrderStatus = "SearchSalesOrderStatus";
			public const string Separator = "Separator";
			/// <summary>
			/// RouteUrl drops any "tabid" key, in any case, that comes from the second collection,
			/// so this key reaches the URL only through the first.
			/// </summary>
			public const string TabID = "TabID";
			public const string TransactionToken = "TransactionToken";
			public const string Type = "Type";
			public const string UserAddressID = "UserAddressID";
			public const string UserAddressPageViewIndex = "UserAddressPageViewIndex";
			public const string UserAddressSortDirection = "UserAddressSortDirection";
			public const string UserAddressSortExpression = "UserAddressSortExpression";
			public const string UserPaymentID = "UserPaymentID";
			public const string UserPaymentPageViewIndex = "UserPaymentPageViewIndex";
			public const string Width = "Width";
			public const string WishListGUID = "WishListGUID";
			public const string WishListID = "WishListID";
			public const string WishListPageViewIndex = "WishListPageViewIndex";
			public const string WishListSortDirection = "WishListSortDirection";
			public const string WishListSortExpression = "WishListSortExpression";
		}

		public static class QueryStringValues
		{
			/// <summary>
			/// An int taken from the PageAction enum, while PageActions.AddToWishList is a string,
			/// so one must be converted before they are compared.
			/// </summary>
			public const int AddToList = (int)PageAction.AddToWishList;
			public const string PageActionAddToWishList = "PageActionAddToWishList";
			public const string PageActionBuyNow = "PageActionBuyNow";
			// The payment gateway returns to the checkout with the action its confirmation URL carries.
			public const string Approved = ActionTypes.Payment;
			public const string Declined = "Declined";

			public static class ObjectType
			{
				public const string Category = "Category";
				public const string Product = "Product";
			}

			/// <summary>
			/// The same capitalized texts as PaymentReturnActions.Cancel and
			/// PaymentReturnActions.Return.
			/// </summary>
			public static class PaymentReturnAction
			{
				public const string Cancel = "Cancel";
				public const string Return = "Return";
			}
		}

		public static class ResourceManager
		{
			/// <summary>The text of a resource key, or the given default when the resources have none.</summary>
			public static string GetString(string key, string resourceFile, string defaultValue)
			{
				// A null or empty result from DNN localization gives defaultValue, so an empty
				// resource text cannot be returned.
				string text = DotNetNuke.Services.Localization.Localization.GetString(key, resourceFile);
				return string.IsNullOrEmpty(text) ? defaultValue : text;
			}
		}

		public static class ResourceKeys
		{
			public const string CountryDescriptionPrefix = "CountryDescriptionPrefix";
			// The checkout's separators and the coupon list's column, as Checkout/Standard24 reads them.
			public const string Shared_ObjectPrefix = "-";
			public const string Shared_ObjectDelimiter = "<br />";
			public const string Storefront_Voucher = "CouponCode";
			public const string Storefront_Voucher_CodePrefix = "";
		}


		public static class ResourcePaths
		{
			/// <summary>
			/// The "~/" prefix marks an application-relative path, which has to be resolved against
			/// the application root before use.
			/// </summary>
			public const string DNNJSON = "~/Resources/Shared/Scripts/json2.js";
		}

		public static class ReturnActions
		{
			public const string Accept = "Accept";
			public const string Cancel = "Cancel";
		}

		public static class SalesOrderDetailStatus
		{
			/// <summary>
			/// Detail statuses from Deleted = 1 to Returned = 6.
			/// </summary>
			public const int Deleted = 1;
			public const int Quote = 2;
			public const int Active = 3;
			public const int Gift = 4;
			public const int Cancelled = 5;
			public const int Returned = 6;
		}

		/// <summary>
		/// Values of the checkout's sales order method list: the number of the SalesOrderMethodType.
		/// </summary>
		public static class SalesOrderMethod
		{
			/// <summary>
			/// Payment is "0" and PurchaseOrder is "1". CreditCard and PaymentMethod are aliases of
			/// "0", and CashOnDelivery of "1".
			/// </summary>
			public const string Payment = "0";
			public const string PurchaseOrder = "1";
			public const string CreditCard = Payment;
			public const string PaymentMethod = Payment;
			public const string CashOnDelivery = PurchaseOrder;
		}

		/// <summary>
		/// The sales order method list value of a sale paid at the checkout, under the names the
		/// payment panel reads it by.
		/// </summary>
		public static class SalesMethod
		{
			/// <summary>
			/// Both names are "0", the value of a sale paid at the checkout.
			/// </summary>
			public const string Online = SalesOrderMethod.Payment;
			public const string W_in = SalesOrderMethod.Payment;
		}

		public enum SalesOrderMethodType
		{
			/// <summary>
			/// Checkout is 0 and PurchaseOrder is 1, and every other member is 0. Because several
			/// names share 0, .NET does not specify which one ToString returns for it, so
			/// EnumTranslator.Translate(SalesOrderMethodType.Layaway) can yield "Checkout".
			/// </summary>
			Checkout,
			PurchaseOrder,
			Order = Checkout,
			PaymentPrepaid = Checkout,
			Delivery = Checkout,
			Layaway = Checkout
		}


		/// <summary>
		/// InProgress is SalesOrderStatusType.Cart, which is 3.
		/// </summary>
		public static class SalesOrderStatuses
		{
			// An order being checked out is still the cart.
			public const int InProgress = SalesOrderStatusType.Cart;
		}

		public static class SalesOrderMethodTypes
		{
			// The value of the checkout's "pay now" order method (see SalesOrderMethod).
			public const string CheckoutSalesOrder = SalesOrderMethod.Payment;
		}

		public static class SalesOrderMethods
		{
			/// <summary>
			/// Sales, PlaceOrder, OptionalPayment and Credit are all "SalesOrder", and only
			/// PurchaseOrder differs. These are words, not the "0" and "1" of SalesOrderMethod, so
			/// the two sets must not be mixed in one comparison.
			/// </summary>
			public const string SalesOrder = "SalesOrder";
			public const string Sales = SalesOrder;
			public const string PlaceOrder = SalesOrder;
			public const string OptionalPayment = SalesOrder;
			public const string Credit = SalesOrder;
			public const string PurchaseOrder = "PurchaseOrder";
		}

		public static class SalesOrderStatusType
		{
			/// <summary>
			/// Every name from Approved through Processing is 1. A test for Paid therefore also
			/// accepts Open or Confirmed.
			/// </summary>
			public const int AuthorisedForProcessing = 1;
			public const int Approved = AuthorisedForProcessing;
			public const int Authorized = AuthorisedForProcessing;
			public const int Confirmed = AuthorisedForProcessing;
			public const int Ordered = AuthorisedForProcessing;
			public const int Open = AuthorisedForProcessing;
			public const int Paid = AuthorisedForProcessing;
			public const int Processing = AuthorisedForProcessing;
			public const int Backordered = 2;
			public const int Backorder = Backordered;
			public const int Preordered = Backordered;
			public const int Waitlist = Backordered;
			/// <summary>
			/// Cart and Incomplete are both 3; Quote and Quoting are 4, while Quoted is a separate
			/// status, 5.
			/// </summary>
			public const int Cart = 3;
			public const int Incomplete = Cart;
			public const int Quote = 4;
			public const int Quoting = Quote;
			public const int Quoted = 5;
			public const int Invoice = 6;
			/// <summary>
			/// Review, UnderReview and Research are aliases of Pending, so all of them are 7.
			/// </summary>
			public const int Pending = 7;
			public const int Review = Pending;
			public const int UnderReview = Pending;
			public const int Research = Pending;
			public const int Declined = 8;
			public const int Cancelled = 9;
			public const int Locked = 10;
			public const int Shipped = 11;
			public const int PartiallyDelivered = 12;
			/// <summary>
			/// Delivered and Fulfilled are both 13; Completed, Complete, OrderCompleted and Closed
			/// are all 14.
			/// </summary>
			public const int Delivered = 13;
			public const int Fulfilled = Delivered;
			public const int Completed = 14;
			public const int Complete = Completed;
			public const int OrderCompleted = Completed;
			public const int Closed = Completed;
		}

		public static class SalesPaymentMethod
		{
			public const int Voucher = (int)PaymentMethodType.Voucher;
		}

		public static class SalesPaymentOriginType
		{
			/// <summary>
			/// Checkout, WebStorefront, Online and Site are all 1; WebManageOrder is 2, Local and
			/// WalkIn are 3, and Recurring is 4.
			/// </summary>
			public const int Checkout = 1;
			public const int WebStorefront = Checkout;
			public const int Online = Checkout;
			public const int Site = Checkout;
			public const int WebManageOrder = 2;
			public const int Local = 3;
			public const int WalkIn = Local;
			public const int Recurring = 4;
		}

		public static class SalesPaymentOrigins
		{
			public const int Buyer = SalesPaymentOrigin.Storefront;
		}

		public static class SalesPaymentStatusType
		{
			/// <summary>
			/// Every name from AwaitingPayment through Pending is 1, and every name from
			/// PaymentReceived through Completed is 2. A payment stored as Pending therefore
			/// matches AwaitingPayment as well.
			/// </summary>
			public const int Payment = 1;
			public const int AwaitingPayment = Payment;
			public const int Incomplete = Payment;
			public const int NotProcessed = Payment;
			public const int Pending = Payment;
			public const int Received = 2;
			public const int PaymentReceived = Received;
			public const int Approved = Received;
			public const int Paid = Received;
			public const int Captured = Received;
			public const int Completed = Received;
			public const int Authorized = 3;
			public const int PartiallyPaid = 4;
			/// <summary>
			/// Failed is an alias of Declined, so both are 5; PartiallyCredited shares 8 with
			/// PartiallyRefunded.
			/// </summary>
			public const int Declined = 5;
			public const int Failed = Declined;
			public const int Cancelled = 6;
			public const int Refunded = 7;
			public const int PartiallyRefunded = 8;
			public const int PartiallyCredited = PartiallyRefunded;
		}

		public static class SeoControlKeys
		{
			public const string ProductList = "ProductList";
		}

		public static class Separators
		{
			public const string Comma = ",";
			/// <summary>
			/// Placed around a number, these give " (15%)".
			/// </summary>
			public const string PercentageClosedParanthesis = "%)";
			public const string SpaceOpenParanthesis = " (";
		}

		public static class SessionKeys
		{
			/// <summary>
			/// Session keys; each is a plain name without any portal part.
			/// </summary>
			public const string LastCartTotalQuantity = "LastCartTotalQuantity";
			public const string LastViewedProductDetailPage = "LastViewedProductDetailPage";
			public const string LastViewedProductListPage = "LastViewedProductListPage";
			public const string ProductComparisonList = "ProductComparisonList";
			public const string ProductSearchTerm = "ProductSearchTerm";
			// The quick order reads the search text it keeps under ProductSearchTerm back under this
			// name, to preselect the variant whose SKU was searched: one session entry.
			public const string ProductVariantSearchTerm = ProductSearchTerm;
			/// <summary>
			/// Separate entries, since each holds its own text.
			/// </summary>
			public const string RecentlyViewedProductVariants = "RecentlyViewedProductVariants";
			public const string TransactionToken = "TransactionToken";
			public const string UserContext = "UserContext";
			public const string UserPayment = "UserPayment";
			public const string WishListID = "WishListID";
		}

		public static class SessionValueKeys
		{
			public const string ProductSearch = "ProductSearch";
			/// <summary>
			/// ProductVariantSKU is the same text as ProductSearch, so both names read and write
			/// one session value.
			/// </summary>
			public const string ProductVariantSKU = ProductSearch; // as SessionKeys.ProductVariantSearchTerm
		}

		public static class Settings
		{
			public static class General
			{
				/// <summary>
				/// These are static readonly fields, not constants: they are read at run time
				/// rather than compiled into callers.
				/// </summary>
				public static readonly bool ShowCountryNameDescriptiveFormat = false;
				public static readonly bool ShowSubdivisionNameDescriptiveFormat = false;
			}

			public static class HtmlElements
			{
				public const string Prefix = "";
			}

			public static class ReservedKeywords
			{
				public const string CouponCode = "CouponCode";
			}
		}

		public static class SortDirections
		{
			/// <summary>
			/// Each starts with a space, so appending it to a column name gives a sort expression
			/// such as "Name ASC".
			/// </summary>
			public const string Ascending = " ASC";
			public const string Descending = " DESC";
		}

		public static class StringDelimiters
		{
			public const string Comma = ",";
		}

		public static class Strings
		{
			/// <summary>
			/// An HTML line break, for joining lines in HTML output only.
			/// </summary>
			public const string NewLine = "<br />";
		}

		public static class Tags
		{
			public const string False = "False";
			/// <summary>
			/// The same texts as CheckBoxValues and LocalizedStrings True and False.
			/// </summary>
			public const string True = "True";
		}

		public static class TokenNames
		{
			/// <summary>
			/// Token names are camelCase, unlike the other names in this class, and must be matched
			/// exactly as written.
			/// </summary>
			public const string productDetailURL = "productDetailURL";
			public const string productReplacements = "productReplacements";
			public const string productVariantName = "productVariantName";
			public const string productVariantOptions = "productVariantOptions";
			public const string quantity = "quantity";
			public const string recurringText = "recurringText";
			public const string salesOrderDetailID = "salesOrderDetailID";
			public const string salesPrice = "salesPrice";
			public const string thumbnailAlternateText = "thumbnailAlternateText";
			public const string thumbnailURL = "thumbnailURL";
			public const string thumbnailVisible = "thumbnailVisible";
			public const string thumbnailWidth = "thumbnailWidth";
			public const string total = "total";
		}

		public static class Tokens
		{
			/// <summary>
			/// A hidden string table read as Tokens.Name[n]. The table was not among the project's
			/// files: the lookup exists only so its callers compile, and returns null for every number.
			/// </summary>
			public sealed class Table
			{
				/// <summary>
				/// The index is ignored.
				/// </summary>
				public string this[int n] { get { return null; } }
			}

			/// <summary>
			/// Each field is its own Table instance. String concatenation treats the null result as
			/// empty text, but a member call on it, such as Length, throws a
			/// NullReferenceException.
			/// </summary>
			public static readonly Table ChartDataTableNewRowPrefixDelimitier = new Table();
			public static readonly Table ChartDataTable_newRow_DateStringFormat = new Table();
			public static readonly Table ChartDataTable_newRow_NumberDelimitier = new Table();
			public static readonly Table ChartDataTable_newRow_NumberSuffix = new Table();
			public static readonly Table ConfigureMessage = new Table();
			public static readonly Table ConfigureMessageFormat = new Table();
			public static readonly Table ConfigureMessageSeparator = new Table();
			public static readonly Table DashboardNewsRssUrl = new Table();
			public static readonly Table DaySalesSnapshotDateViewState = new Table();
			public static readonly Table DaySalesSnapshotPreviousDateViewState = new Table();
			public static readonly Table GenerateLineChartScriptCartesianProductToken = new Table();
			public static readonly Table GenerateLineChartScriptIdentifier = new Table();
			public static readonly Table GenerateLineChartScriptPrefix = new Table();
			public static readonly Table GenerateLineChartScriptSuffix = new Table();
			public static readonly Table GoogleChartApiUrl = new Table();
			public static readonly Table GooglePlatformApiUrl = new Table();
			public static readonly Table MonthSalesSnapshotDateViewState = new Table();
			public static readonly Table MonthSalesSnapshotPreviousDateViewState = new Table();
			public static readonly Table NullString = new Table();
			public static readonly Table PercentChangeAvgOrderAmountStringFormat = new Table();
			public static readonly Table PercentChangeNumberOfOrdersStringFormat = new Table();
			public static readonly Table PercentChangeRevenueStringFormat = new Table();
			/// <summary>
			/// The licence key of the store. It was not among the project's files, so it stays
			/// unset and licence checks that need it refuse.
			/// </summary>
			public static readonly string PublicKey = null;
			public static readonly Table QuarterSalesSnapshotDateViewState = new Table();
			public static readonly Table QuarterSalesSnapshotPreviousDateViewState = new Table();
			public static readonly Table ReturnRootUrlParameter = new Table();
			public static readonly Table RssItem = new Table();
			public static readonly Table RssItemDescription = new Table();
			public static readonly Table RssItemTitle = new Table();
			/// <summary>
			/// The site's secret that Configuration.SecurityEncryptionKey is encrypted under: the
			/// appSettings entry "Fenrotor.SolmeTec.SecurityKey" of web.config.
			/// </summary>
			public static string SecurityKey { get { return System.Configuration.ConfigurationManager.AppSettings["Fenrotor.SolmeTec.SecurityKey"] ?? ""; } }
			public static readonly Table TargetInstall = new Table();
			public static readonly Table TargetModules = new Table();
			public static readonly Table TargetOrders = new Table();
			public static readonly Table TargetRecurringOrders = new Table();
			public static readonly Table TargetStoresSettingsModulesFeatures = new Table();
			public static readonly Table VersionLiteralEditionPrefix = new Table();
			public static readonly Table VersionLiteralEditionSeparator = new Table();
			public static readonly Table VersionLiteralPrefix = new Table();
			public static readonly Table VersionLiteralSuffix = new Table();
			public static readonly Table VersionLiteralSuffixFreeTrial = new Table();
			public static readonly Table WeekSalesSnapshotDateViewState = new Table();
			public static readonly Table WeekSalesSnapshotPreviousDateViewState = new Table();
			public static readonly Table YearSalesSnapshotDateViewState = new Table();
			public static readonly Table YearSalesSnapshotPreviousDateViewState = new Table();
		}

		public static class UserContext
		{
			/// <summary>
			/// UserContext holds "Backend", while UserContexts uses "Admin" and "Store"; the two
			/// classes are different sets of texts.
			/// </summary>
			public const string Backend = "Backend";
		}

		public static class UserContextType
		{
			/// <summary>
			/// Manager is an alias of Admin, so both are 1.
			/// </summary>
			public const int Admin = 1;
			public const int Manager = Admin;
		}

		public static class UserContexts
		{
			public const string Admin = "Admin";
			public const string Store = "Store";
		}

		public static class ValidateGroup
		{
			/// <summary>
			/// The three validation groups below have different names. ASP.NET validators act
			/// together only when their ValidationGroup texts are equal, so these groups do not
			/// validate together.
			/// </summary>
			public const string ProductVariant = "ProductVariant";
		}

		public static class ValidationGroupKeys
		{
			public const string ProductVariantAddToCart = "ProductVariantAddToCart";
		}

		public static class ValidationGroups
		{
			public const string AddToCart = "AddToCart";
		}

		public static class ViewNamesTab
		{
			/// <summary>
			/// Tab view names compared as text; each value equals its member name.
			/// </summary>
			public const string Accessories = "Accessories";
			public const string Details = "Details";
			public const string GalleryImages = "GalleryImages";
			public const string ProductReview = "ProductReview";
			public const string ProductVariantsList = "ProductVariantsList";
			public const string Specification = "Specification";
		}

		public static class VoucherHistoryOperation
		{
			/// <summary>
			/// The only operation number defined here, 1.
			/// </summary>
			public const int AssignOrder = 1;
		}



		public static class WebFormControlNames
		{
			public const string Quantity = "Quantity";
		}

		public static class WishListTypes
		{
			/// <summary>
			/// The only wish list type defined here, 1.
			/// </summary>
			public const int Recent = 1;
		}
    }
}
