/*
 * Builds a manufacturer navigation tree for a storefront module. Page_Init resolves the tab of the
 * portal's product-list module, and Page_Load uses that tab ID in the link of every node, so Init
 * must run first. On the first request, Load reads an optional manufacturer ID from the query
 * string, gets the published manufacturers, adds one linked node per manufacturer, and highlights
 * the one that matches.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Manufacturer.Standard1
{
	using System;
	using System.Linq;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Fenrotor.Business.Fenrotor.SolmeTec;
	using Fenrotor.Data.Dnn;

	using Telerik.Web.UI;

	using Util = Fenrotor.Dnn.Util;

	public class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Set in Page_Init; every node's link targets this tab.
		/// </summary>
		private int productListTabID;

		protected DotNetNuke.Web.UI.WebControls.DnnTreeView ManufacturerDnnTreeView;

		#region PageEvents

		/// <summary>
		/// Handles the Init event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Init(object sender, EventArgs e)
		{
			this.productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);
		}

		/// <summary>
		/// Handles the Load event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Load(object sender, EventArgs e)
		{
			this.LocalResourceFile = (null == this.ID) ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));

			// Nodes are built only on the first request; postbacks rebuild nothing here.
			if (!this.IsPostBack)
			{
				int? manufacturerID = null;
				// The raw query value is decoded first; an empty result leaves manufacturerID
				// null, so no node gets selected.
				if (!string.IsNullOrEmpty((Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID]))))
				{
					manufacturerID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID]));
				}

				// With caching enabled, the list is sorted by DisplayOrder and then by name;
				// otherwise it keeps the order GetAll returns.
				var manufacturers = DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching
					? new ManufacturerController().GetCachedManufacturers(this.PortalId)
						.Where(c => c.Published)
						.OrderBy(c => c.DisplayOrder)
						.ThenBy(c => c.Name.GetValue()).ToList()
					: new ManufacturerController().GetAll("1", 0, 0, this.PortalId).Where(c => c.Published).ToList();

				foreach (var manufacturer in manufacturers)
				{
					var radTreeNode = new RadTreeNode(manufacturer.Name.GetValue(), manufacturer.ManufacturerID.ToString());
					// The query value combines the ID with the UrlName, falling back to Name when
					// UrlName is empty, and is URL-encoded.
					radTreeNode.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(this.productListTabID, null, $"{Global.QueryStringKeys.ManufacturerID}={this.Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue()))}");
					radTreeNode.Style["padding-left"] = "4px";

					this.ManufacturerDnnTreeView.Nodes.Add(radTreeNode);

					if (manufacturerID.HasValue)
					{
						if (manufacturer.ManufacturerID == manufacturerID && manufacturerID.HasValue)
						{
							// Only the node whose ID equals the query's manufacturer ID is
							// selected and expanded.
							radTreeNode.Selected = true;
							radTreeNode.Expanded = true;
						}
					}
				}
			}
		}

		#endregion PageEvents
	}
}
