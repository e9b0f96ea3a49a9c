/*
 * Builds a flat tree of published distributors that link to the product-list page filtered by
 * distributor. Page_Init resolves the product-list tab before Page_Load uses it in node URLs. On
 * first load only, Page_Load reads the current distributor from the query string, loads
 * distributors from the cache or the controller depending on the host performance setting, and
 * selects the matching node.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Telerik.Web.UI;

using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Distributor.Standard1
{
	public class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Target tab for every node link. It is set in Page_Init and read in Page_Load.
		/// </summary>
		private int productListTabID;

		protected DotNetNuke.Web.UI.WebControls.DnnTreeView DistributorDnnTreeView;

		private void Page_Init(object sender, System.EventArgs e)
		{
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// With no control ID, the page file name is appended to the resource path. Otherwise
			// the ID segment of the path is replaced by that file name.
			LocalResourceFile = this.ID == null
				? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)
				: LocalResourceFile.Replace(this.ID, Path.GetFileName(AppRelativeVirtualPath));

			if (!IsPostBack)
			{
				int? currentDistributorID = null;

				// An ID is parsed only when the decoded query value is non-empty. Otherwise no
				// node is preselected.
				if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
				{
					currentDistributorID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]));
				}

				List<Fenrotor.Business.Fenrotor.SolmeTec.Distributor> distributors;

				if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					distributors = new DistributorController().GetCachedDistributors(PortalId);

					// The cached list keeps only published entries, ordered by DisplayOrder with
					// ties broken by localized name.
					distributors =
					(
						from c in distributors
						where c.Published
						orderby c.DisplayOrder, ContentLocale.GetValue(c.Name)
						select c
					).ToList();
				}
				else
				{
					distributors = new DistributorController().GetAll("", 0, 0, PortalId).ToList();

					// Only the Published filter applies here, so nodes keep the order GetAll
					// returns.
					distributors =
					(
						from c in distributors
						where c.Published
						select c
					).ToList();
				}

				foreach (Fenrotor.Business.Fenrotor.SolmeTec.Distributor d in distributors)
				{
					RadTreeNode node = new RadTreeNode(ContentLocale.GetValue(d.Name), d.DistributorID.ToString());
                    // The link value joins the ID with the localized UrlName, or with the
                    // localized Name when UrlName is empty. It is URL-encoded before going into
                    // the query string.
                    node.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(d.DistributorID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(d.UrlName)) ? ContentLocale.GetValue(d.Name) : ContentLocale.GetValue(d.UrlName)))));
					DistributorDnnTreeView.Nodes.Add(node);

					if (currentDistributorID != null && d.DistributorID == currentDistributorID && currentDistributorID != null)
					{
						node.Selected = true;
						node.Expanded = true;
					}
				}

				DistributorDnnTreeView.DataBind();
			}
		}
	}
}
