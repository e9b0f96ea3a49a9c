/*
 * A product search box for DotNetNuke pages. On the first request it fills the text box with the
 * search query from the URL. On submit it rebuilds the query string with the new search text and
 * redirects to a page that lists products. Page_Init sets the product list tab ID and the resource
 * file before Page_Load and the click handler run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Common;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductSearch.Standard1
{
    public class Display : StorefrontPortalModuleBase
    {
        private int productListTabID;

        protected Panel SearchFormPanel;
        protected TextBox QueryTextBox;
        protected DnnRadButton SearchDnnRadButton;

        private void Page_Init(object sender, EventArgs e)
        {
            new ModuleController();
            // The default product list tab is found once at init and is used only when the current
            // tab has no product list module.
            this.productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);
            // With no control ID the file name is appended; otherwise the ID inside the path is
            // replaced by the file name.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Skipped on postback so the text the user typed is not overwritten.
            if (this.IsPostBack) return;
            this.QueryTextBox.Text = this.Request.QueryString[Global.QueryStringKeys.SearchQuery];
        }

        protected void SearchDnnRadButton_Click(object sender, EventArgs e)
        {
            List<string> queries = new List<string>();

            foreach (string queryString in this.Request.QueryString.AllKeys)
            {
                // Null keys and tabid/mid, matched in any letter case, are never copied.
                if (queryString == null || queryString.ToLower() == "tabid" || queryString.ToLower() == "mid") continue;

                // Paging, the old query and the category are dropped so a new search starts fresh;
                // every other key is URL-encoded and kept.
                if (queryString != Global.QueryStringKeys.PageViewNumber && queryString != Global.QueryStringKeys.SearchQuery && queryString != Global.QueryStringKeys.CategoryID)
                    queries.Add(HttpUtility.UrlEncode(queryString) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[queryString]));
            }

            // An empty box adds no query key, so submitting it clears the search.
            if (this.QueryTextBox.Text != "")
            {
                queries.Add(Global.QueryStringKeys.SearchQuery + "=" + HttpUtility.UrlEncode(this.QueryTextBox.Text) );
            }

            List<ModuleInfo> globalModules = new ModuleController().GetTabModules(PortalSettings.ActiveTab.TabID).Values.ToList();
            if (globalModules.Exists(c => c.ModuleDefinition.DefinitionName == Global.ModuleDefinitionNames.ProductList))
            {
                // Passing false stops the redirect from aborting the request with a
                // ThreadAbortException.
                this.Response.Redirect(Globals.NavigateURL("", queries.ToArray()), false);
            }
            else
            {
                this.Response.Redirect(Globals.NavigateURL(productListTabID, null, queries.ToArray()), false);
            }
        }
    }
}
