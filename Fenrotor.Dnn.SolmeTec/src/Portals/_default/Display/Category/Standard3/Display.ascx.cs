/*
 * Builds a navigation tree of the portal's categories, where each node links to the product list
 * page filtered by that category. Page_Init resolves the product list tab ID first, and
 * ProduceResults later uses it for every node URL. On first load only, Page_Load reads the current
 * category from the query string, fetches the cached sorted categories and calls ProduceResults.
 * ProduceResults walks the hierarchy recursively from the root categories, adds only available
 * ones and expands the path to the current category; the tree is then data-bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Category.Standard3
{
    using Category = Fenrotor.Business.Fenrotor.SolmeTec.Category;

    public class Display : StorefrontPortalModuleBase
    {
        # region "Variables"

        int productListTabID;
        CategoryController categoryController;
        protected DnnTreeView CategoryDnnTreeView;

        # endregion

        # region "Constructors"

        public Display()
            : base()
        {
            categoryController = new CategoryController();
        }

        # endregion

        # region "Private Methods"

        private void Page_Init(object sender, EventArgs e)
        {
            // get module default tab IDs
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Uses the control's own file name for the resource file: it is appended when the
            // control has no ID, and otherwise replaces the ID inside the path.
            base.LocalResourceFile = this.ID == null ? this.LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));

            if (!IsPostBack)
            {
                // query string parameters
                int? currentCategoryID = null;
                // The parsed value then goes to int.Parse, so it must be a whole number for the
                // page to load.
                if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
                {
                    currentCategoryID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]));
                }

                List<Category> categories = categoryController.GetCachedPublicSortedCategories(PortalId);

                ProduceResults(categories, null, null, currentCategoryID);
                CategoryDnnTreeView.DataBind();
            }
        }

        /// <summary>
        /// Here c is the parent category and e is its tree node; when both are null, the top-level
        /// categories go straight into the tree view.
        /// </summary>
        private void ProduceResults(List<Category> categories, Category c, RadTreeNode e, int? currentCategoryID)
        {
            if (categories != null && categories.Count() > 0)
            {
                // At the top level, the children are the categories with no ParentCategoryID;
                // below it, they are the categories whose ParentCategoryID equals c.CategoryID.
                List<Category> childCategories =
                    c == null ?
                    categories.FindAll(delegate(Category c2) { return !c2.ParentCategoryID.HasValue; }) :
                    categories.FindAll(delegate(Category c2) { return c2.ParentCategoryID.HasValue && c2.ParentCategoryID == c.CategoryID; });

                foreach (Category cat in childCategories)
                {
                    // The recursive call happens only inside this branch, so an unavailable
                    // category hides its whole subtree.
                    if (categoryController.IsAvailable(cat, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        string nodeTitle = ContentLocale.GetValue(cat.Name);
                        RadTreeNode nd = new RadTreeNode(nodeTitle, cat.CategoryID.ToString());
                        // The query value is built from the localized UrlName, or from the
                        // localized Name when UrlName is empty.
                        string[] queryStrings = { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(cat.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(cat.UrlName)) ? ContentLocale.GetValue(cat.Name) : ContentLocale.GetValue(cat.UrlName))) };
                        nd.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productListTabID, null, queryStrings);

                        // set as child to parent node, if no parent node then, add to tree view control
                        if (e != null)
                        {
                            e.Nodes.Add(nd);
                        }
                        else
                        {
                            CategoryDnnTreeView.Nodes.Add(nd);
                        }

                        // Each node is attached to its parent before it recurses, so the
                        // ParentNode chain up to the root already exists here and every ancestor
                        // of the current category can be expanded.
                        if (currentCategoryID.HasValue && cat.CategoryID == currentCategoryID)
                        {
                            nd.Selected = true;
                            nd.Expanded = true;
                            RadTreeNode p = nd.ParentNode;
                            while (p != null)
                            {
                                p.Expanded = true;
                                p = p.ParentNode;
                            }
                        }
                        else
                        {
                            nd.Expanded = false;
                        }

                        ProduceResults(categories, cat, nd, currentCategoryID);
                    }
                }
            }
        }

        # endregion
    }
}
