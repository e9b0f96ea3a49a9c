/*
 * Builds the URL of a product list page for a tab, narrowed by an optional category, manufacturer,
 * distributor and search text, through Globals.NavigateURL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    /// <summary>Link to the page holding the ProductList module.</summary>
    public class ProductListModel
    {
        public string TabUrl { get; set; }

        public ProductListModel MapProductList(int tabID, int? categoryID, int? manufacturerID, int? distributorID, string searchQuery)
        {
            // Each parameter is added only when given. For example, categoryID 5 with the rest
            // null yields the single entry CategoryID=5 (key from Global.QueryStringKeys), and
            // all-empty inputs yield the bare tab URL.
            var parameters = new List<string>();
            if (categoryID.HasValue) parameters.Add(Global.QueryStringKeys.CategoryID + "=" + categoryID.Value);
            if (manufacturerID.HasValue) parameters.Add(Global.QueryStringKeys.ManufacturerID + "=" + manufacturerID.Value);
            if (distributorID.HasValue) parameters.Add(Global.QueryStringKeys.DistributorID + "=" + distributorID.Value);
            // A null or empty search string is left out, and any other is URL-encoded as free
            // text; the integer IDs above are added without encoding.
            if (!string.IsNullOrEmpty(searchQuery)) parameters.Add(Global.QueryStringKeys.SearchQuery + "=" + System.Web.HttpUtility.UrlEncode(searchQuery));
            TabUrl = Globals.NavigateURL(tabID, "", parameters.ToArray());
            return this;
        }
    }
}
