/*
 * Builds a tree of the portal's public categories in which each node links to the product-list
 * page, and marks the category named in the query string. Page_Init looks up the product-list tab
 * ID, which Page_Load later needs when it builds the node URLs. On the first request only,
 * Page_Load reads the current category ID, gets the cached sorted categories and passes them to
 * BindCategoryTree. BindCategoryTree works recursively, starting at the root categories. On
 * postbacks the tree is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Data.Dnn;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Category.Standard2
{
    public class Display : StorefrontPortalModuleBase
    {

        #region Private Members

        /// <summary>
        /// Set in Page_Init and used in every node's NavigateUrl.
        /// </summary>
        private int productListTabID;
        CategoryController categoryController;

        #endregion

        #region Controls

        protected DnnTreeView CategoryDnnTreeView;

        #endregion

        #region Constructors

        public Display()
        {

            categoryController = new CategoryController();
        }

        #endregion

        #region Event Handlers

        private void Page_Init(object sender, EventArgs e)
        {
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Fix to make it work in the localized sites
            LocalResourceFile = this.ID == null ? LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));

            if (!Page.IsPostBack)
            {
                int? currentCategoryID = null;
                // A missing or empty query value leaves currentCategoryID null, so no node is
                // selected or expanded.
                if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]))) currentCategoryID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]));

                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> categories = categoryController.GetCachedPublicSortedCategories(PortalId);
                // A null parent category and a null parent node make the first call pick the root
                // categories, those whose ParentCategoryID is null, and add them directly to the
                // tree view.
                BindCategoryTree(categories, null, null, currentCategoryID);
            }
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Each call filters the full flat list again to find the children of parentCategory.
        /// Recursion continues only below categories that were added, so the tree mirrors the
        /// ParentCategoryID links.
        /// </summary>
        private void BindCategoryTree(List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> categories, global::Fenrotor.Business.Fenrotor.SolmeTec.Category parentCategory, RadTreeNode parentNode, int? currentCategoryID)
        {
            if (categories != null && categories.Count() > 0)
            {
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> childCategories;

                if (parentCategory==null) childCategories = categories.FindAll(c => c.ParentCategoryID == null);
                else childCategories = categories.FindAll(c => c.ParentCategoryID == parentCategory.CategoryID);

                foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category c in childCategories)
                {
                    // A category that fails IsAvailable is left out together with all of its
                    // descendants, because the recursive call below is never reached for it.
                    if (categoryController.IsAvailable(c, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        RadTreeNode node = new RadTreeNode(ContentLocale.GetValue(c.Name), c.CategoryID.ToString());
                        // The query value combines the category ID with the localized UrlName, or
                        // with the localized Name when UrlName is empty.
                        node.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "",new string[] {Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName)))});
                        node.Style["font-size"] = "9pt";
                        if (parentNode != null) parentNode.Nodes.Add(node);
                        else CategoryDnnTreeView.Nodes.Add(node);

                        // The node is already attached to its parent at this point, so the
                        // ParentNode chain is in place and every ancestor up to the root can be
                        // expanded.
                        if (currentCategoryID.HasValue && c.CategoryID == currentCategoryID)
                        {
                            node.Selected = true;
                            node.Expanded = true;
                            RadTreeNode parent = node.ParentNode;
                            while (parent != null)
                            {
                                parent.Expanded = true;
                                parent = parent.ParentNode;
                            }

                        }
                        else node.Expanded = false;

                        // This call runs after the node is attached, so each child is added under
                        // it.
                        BindCategoryTree(categories, c, node, currentCategoryID);
                    }
                }
            }            
        }

        #endregion
    }
}
