/*
 * Builds the URL of a product detail page from a tab ID, an optional product and variant, and
 * optionally the current page's query string. Each piece becomes a key=value string, and
 * Globals.NavigateURL turns them into the final link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the ProductDetail module.</summary>
    public class ProductDetailModel
    {
        public string TabUrl { get; set; }

        public ProductDetailModel MapProductDetail(int tabID, Product product, ProductVariant productVariant, System.Collections.Specialized.NameValueCollection queryString = null)
        {
            // Entries go in order: product ID, then variant ID, then carried-over keys. For
            // example, product 7 with variant 12 and no query string gives two entries,
            // ProductID=7 and ProductVariantID=12, under the key names in Global.QueryStringKeys.
            var parameters = new List<string>();
            if (product != null) parameters.Add(Global.QueryStringKeys.ProductID + "=" + product.ProductID);
            if (productVariant != null) parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" + productVariant.ProductVariantID);
            if (queryString != null)
            {
                // The list page's own parameters (paging, sorting, filters) are carried over.
                foreach (string key in queryString.AllKeys.Where(k => k != null && k != Global.QueryStringKeys.ProductID && k != Global.QueryStringKeys.ProductVariantID && k != Global.QueryStringKeys.TabID))
                {
                    // Null keys and the product, variant and tab keys were skipped above, so the
                    // new IDs are not duplicated by old ones. Values are URL-encoded; keys are
                    // added as they are.
                    parameters.Add(key + "=" + System.Web.HttpUtility.UrlEncode(queryString[key]));
                }
            }
            TabUrl = Globals.NavigateURL(tabID, "", parameters.ToArray());
            return this;
        }
    }
}
