/*
 * Builds a one-level tree of published manufacturers, each node linking to the product-list page
 * filtered by that manufacturer. Page_Init looks up the product-list tab so that Page_Load can
 * compose node URLs. Nodes are created only on the first request. The manufacturer named in the
 * query string is shown selected and expanded, and the list source depends on whether host caching
 * is turned off.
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

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Manufacturer.Standard2
{
	public class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Tab resolved in Page_Init that every node's NavigateUrl points to.
		/// </summary>
		private int productListTabID;

		protected DotNetNuke.Web.UI.WebControls.DnnTreeView ManufacturerDnnTreeView;

		private void Page_Init(object sender, System.EventArgs e)
		{
		    productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The resource file becomes the path plus the file name of this page. When the control
			// has an ID, that ID is swapped for the file name.
			LocalResourceFile = this.ID == null
				? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)
				: LocalResourceFile.Replace(this.ID, Path.GetFileName(AppRelativeVirtualPath));

			if (!IsPostBack)
			{
				int? currentManufacturerID = null;

				// An empty decoded ManufacturerID leaves currentManufacturerID null, so no node is
				// selected.
				if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
				{
					currentManufacturerID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]));
				}

				List<Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer> manufacturers;

				if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					manufacturers = new ManufacturerController().GetCachedManufacturers(PortalId);

					// When caching is enabled, unpublished manufacturers are dropped and the rest
					// are sorted by DisplayOrder, then by localized name.
					manufacturers =
					(
						from m in manufacturers
						where m.Published
						orderby m.DisplayOrder, ContentLocale.GetValue(m.Name)
						select m
					).ToList();
				}
				else
				{
					manufacturers = new ManufacturerController().GetAll("", 0, 0, PortalId).ToList();

					// With NoCaching, the list is filtered to published entries but not re-sorted.
					manufacturers =
					(
						from m in manufacturers
						where m.Published
						select m
					).ToList();
				}

				foreach (Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer m in manufacturers)
				{
					RadTreeNode node = new RadTreeNode(ContentLocale.GetValue(m.Name), m.ManufacturerID.ToString());
                    // Node text is the localized name and the node value is the ID. The URL
                    // carries the ID combined with the localized UrlName, falling back to Name
                    // when UrlName is empty.
                    node.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(m.ManufacturerID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(m.UrlName)) ? ContentLocale.GetValue(m.Name) : ContentLocale.GetValue(m.UrlName)))));
					ManufacturerDnnTreeView.Nodes.Add(node);

					if (currentManufacturerID != null && m.ManufacturerID == currentManufacturerID && currentManufacturerID != null)
					{
						node.Selected = true;
						node.Expanded = true;
					}
				}

				ManufacturerDnnTreeView.DataBind();
			}
		}
	}
}
