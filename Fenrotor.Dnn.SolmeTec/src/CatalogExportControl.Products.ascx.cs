/*
 * Builds an in-memory table of the portal's active products for the catalog export, one row per
 * product in ascending ProductID order. Each row is marked "Insert", text fields pass through
 * ContentLocale.GetValue, and UTC timestamps are converted to the portal's time zone and written
 * as "yyyy-MM-dd HH:mm:ss" strings. The method reads PortalId, PortalSettings and ContentLocale
 * from the surrounding control, so it must run where those are available.
 */
using System;
using System.Data;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogExportControl : StorefrontPortalModuleBase
	{
        /// <summary>
        /// Returns a new DataTable each call. The columns are declared first, then filled from each
        /// product, so the column order below is the column order of the export.
        /// </summary>
        private DataTable DecodeProducts()
        {
            // Sorting by ProductID gives a stable row order between exports of the same data.
            var products = new ProductController().GetActiveProducts(PortalId).OrderBy(x => x.ProductID);
            // Columns are added by name only, so each one is a string column. Numbers and flags
            // are stored as their text form, such as True or False for a flag.
            var dt = new DataTable();
            dt.Columns.Add("Action");
            dt.Columns.Add("ProductID");
            dt.Columns.Add("ProductKey");
            dt.Columns.Add("AllowInternetOrder");
            dt.Columns.Add("AllowPhoneOrder");
            dt.Columns.Add("AllowProductReview");
            dt.Columns.Add("AvailabilityRule");
            dt.Columns.Add("BuyingGuide");
            dt.Columns.Add("BuyingGuideName");
            dt.Columns.Add("CreateDate");
            dt.Columns.Add("DisplayOrder");
            dt.Columns.Add("DisplayTemplate");
            dt.Columns.Add("DynamicFormCode");
            dt.Columns.Add("Extension");
            dt.Columns.Add("FAQ");
            dt.Columns.Add("FAQName");
            dt.Columns.Add("Featured");
            dt.Columns.Add("MetaDescription");
            dt.Columns.Add("MetaKeywords");
            dt.Columns.Add("Name");
            dt.Columns.Add("Overview");
            dt.Columns.Add("OverviewName");
            dt.Columns.Add("PageTitle");
            dt.Columns.Add("ProductDetailUrl");
            dt.Columns.Add("ProductType");
            dt.Columns.Add("Published");
            dt.Columns.Add("RedirectUrl");
            dt.Columns.Add("SellerID");
            dt.Columns.Add("ShowAddToCart");
            dt.Columns.Add("ShowAddToWishList");
            dt.Columns.Add("ShowBuyNow");
            dt.Columns.Add("ShowInventory");
            dt.Columns.Add("ShowMSRP");
            dt.Columns.Add("ShowPrice");
            dt.Columns.Add("ShowQuantity");
            dt.Columns.Add("ShowRewardPoints");
            dt.Columns.Add("ShowSavings");
            dt.Columns.Add("ShowSeeDetails");
            dt.Columns.Add("ShowSKU");
            dt.Columns.Add("ShowSocialShare");
            dt.Columns.Add("ShowUpdate");
            dt.Columns.Add("Specifications");
            dt.Columns.Add("SpecificationsName");
            dt.Columns.Add("StartDate");
            dt.Columns.Add("StopDate");
            dt.Columns.Add("Summary");
            dt.Columns.Add("Terms");
            dt.Columns.Add("TermsName");
            dt.Columns.Add("UpdateDate");
            dt.Columns.Add("UrlName");
            foreach (var product in products)
            {
                var dr = dt.NewRow();
                // Every row gets the same constant action. No row is ever marked with anything
                // other than "Insert".
                dr["Action"] = "Insert";
                dr["ProductID"] = product.ProductID;
                dr["ProductKey"] = product.ProductKey;
                dr["AllowInternetOrder"] = product.AllowInternetOrder;
                dr["AllowPhoneOrder"] = product.AllowPhoneOrder;
                dr["AllowProductReview"] = product.AllowProductReview;
                dr["AvailabilityRule"] = product.AvailabilityRule;
                // Text fields go through ContentLocale.GetValue rather than being copied raw.
                // Plain values such as flags, IDs and URLs are copied directly.
                dr["BuyingGuide"] = ContentLocale.GetValue(product.BuyingGuide);
                dr["BuyingGuideName"] = ContentLocale.GetValue(product.BuyingGuideName);
                // The UTC value is shifted into PortalSettings.TimeZone before formatting. For
                // example, 14:30 UTC in a zone at UTC+2 becomes 16:30. HH gives a 24-hour clock.
                // ConvertTimeFromUtc throws if the DateTime's Kind is Local.
                dr["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(product.CreateDate, PortalSettings.TimeZone).ToString("yyyy-MM-dd HH:mm:ss");
                dr["DisplayOrder"] = product.DisplayOrder;
                dr["DisplayTemplate"] = product.DisplayTemplate;
                dr["DynamicFormCode"] = product.DynamicFormCode;
                dr["Extension"] = product.Extension;
                dr["FAQ"] = ContentLocale.GetValue(product.FAQ);
                dr["FAQName"] = ContentLocale.GetValue(product.FAQName);
                dr["Featured"] = product.Featured;
                dr["MetaDescription"] = ContentLocale.GetValue(product.MetaDescription);
                dr["MetaKeywords"] = ContentLocale.GetValue(product.MetaKeywords);
                dr["Name"] = ContentLocale.GetValue(product.Name);
                dr["Overview"] = ContentLocale.GetValue(product.Overview);
                dr["OverviewName"] = ContentLocale.GetValue(product.OverviewName);
                dr["PageTitle"] = ContentLocale.GetValue(product.PageTitle);
                dr["ProductDetailUrl"] = product.ProductDetailUrl;
                dr["ProductType"] = product.ProductType;
                dr["Published"] = product.Published;
                dr["RedirectUrl"] = product.RedirectUrl;
                dr["SellerID"] = product.SellerID;
                dr["ShowAddToCart"] = product.ShowAddToCart;
                dr["ShowAddToWishList"] = product.ShowAddToWishList;
                dr["ShowBuyNow"] = product.ShowBuyNow;
                dr["ShowInventory"] = product.ShowInventory;
                dr["ShowMSRP"] = product.ShowMSRP;
                dr["ShowPrice"] = product.ShowPrice;
                dr["ShowQuantity"] = product.ShowQuantity;
                dr["ShowRewardPoints"] = product.ShowRewardPoints;
                dr["ShowSavings"] = product.ShowSavings;
                dr["ShowSeeDetails"] = product.ShowSeeDetails;
                dr["ShowSKU"] = product.ShowSKU;
                dr["ShowSocialShare"] = product.ShowSocialShare;
                dr["ShowUpdate"] = product.ShowUpdate;
                dr["Specifications"] = ContentLocale.GetValue(product.Specifications);
                dr["SpecificationsName"] = ContentLocale.GetValue(product.SpecificationsName);
                // A missing StartDate is stored as null instead of being converted. The (string)
                // cast gives both branches of the conditional a common type. Without it, null and
                // the formatted string would not compile together.
                dr["StartDate"] = product.StartDate == null ? (string)null : TimeZoneInfo.ConvertTimeFromUtc(product.StartDate.Value, PortalSettings.TimeZone).ToString("yyyy-MM-dd HH:mm:ss");
                // Same null-or-convert rule as StartDate, using the same portal time zone and
                // format.
                dr["StopDate"] = product.StopDate == null ? (string)null : TimeZoneInfo.ConvertTimeFromUtc(product.StopDate.Value, PortalSettings.TimeZone).ToString("yyyy-MM-dd HH:mm:ss");
                dr["Summary"] = ContentLocale.GetValue(product.Summary);
                dr["Terms"] = ContentLocale.GetValue(product.Terms);
                dr["TermsName"] = ContentLocale.GetValue(product.TermsName);
                // UpdateDate is non-nullable here, like CreateDate, so it is always converted.
                dr["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(product.UpdateDate, PortalSettings.TimeZone).ToString("yyyy-MM-dd HH:mm:ss");
                dr["UrlName"] = ContentLocale.GetValue(product.UrlName);
                // The row joins the table only after every column is set.
                dt.Rows.Add(dr);
            }
            // With no active products, the table still has all its columns but no rows.
            return dt;
        }
	}
}
