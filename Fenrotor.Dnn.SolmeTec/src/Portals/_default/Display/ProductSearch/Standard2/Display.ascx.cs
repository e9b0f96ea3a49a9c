/*
 * Shows a product search box and turns a click into a redirect that carries the search term.
 * Page_Init finds the product list tab and sets the resource file, Page_Load fills the box from
 * the query string, and the click handler rebuilds the query string with the new term and
 * redirects to a tab showing the product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using System.IO;
using DotNetNuke.Common;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductSearch.Standard2
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Redirect target used by the click handler when the current tab has no product list
        /// module.
        /// </summary>
        private int productListTabID;

        private void Page_Init(object sender, EventArgs e)
        {
            var controller = new ModuleController();

            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);

            // Either way the resource file path ends in this control's file name rather than its
            // ID.
            LocalResourceFile = this.ID == null ? LocalResourceFile += Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Only on first load, so a postback keeps the text the user typed.
            if (!IsPostBack)
            {
                QueryTextBox.Text = Request.QueryString[Global.QueryStringKeys.SearchQuery];
            }
        }

        protected void SearchLinkButton_Click(object sender, EventArgs e)
        {
            var query = new List<String>();

            foreach (var key in Request.QueryString.AllKeys)
            {
                // AllKeys holds null for a value given without a key, so that entry is skipped.
                // Paging, category, the old search term, tabid, portalid and dnnprintmode are dropped;
                // only tabid, portalid and dnnprintmode match case-insensitively.
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "portalid" && key.ToLower() != "dnnprintmode" && key != Global.QueryStringKeys.PageViewNumber && key != Global.QueryStringKeys.SearchQuery && key != Global.QueryStringKeys.CategoryID)
                {
                    query.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            // An empty box adds no search key, so the redirect carries no search term.
            if (QueryTextBox.Text != "")
            {
                query.Add(Global.QueryStringKeys.SearchQuery + "=" + HttpUtility.UrlEncode(QueryTextBox.Text));
            }

            var modules = new ModuleController().GetTabModules(PortalSettings.ActiveTab.TabID).Values.ToList();

            // Stays on the current tab when it already has a product list module; otherwise goes
            // to the tab found in Page_Init.
            if (modules.Exists(c => c.ModuleDefinition.DefinitionName == Global.ModuleDefinitionNames.ProductList))
            {
                // Passing false means the response is not ended straight away.
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", query.ToArray()), false);
            }
            else
            {
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(productListTabID, null, query.ToArray()), false);
            }
        }
    }
}
