/*
 * Lists the signed-in user's rights in a grid. On the first load it fetches the user's rights,
 * looks up each right's definition to get a display name, and binds a two-column Name/Code table
 * to the grid. Postbacks skip this rebuild. The module offers no actions.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Dnn.SolmeTec
{
	/// <summary>
	/// The DNN View SolmeTec Manage Right user control.
	/// </summary>
	public class ViewSolmeTecManageRight : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
	{
		/// <summary>
		/// The grid listing the rights.
		/// </summary>
		protected GridView RightGridView;

		#region Event Handlers

		/// <summary>
		/// Handles the Page Load event.
		/// </summary>
		/// <param name="sender">Standard parameter; not used.</param>
		/// <param name="e">Standard parameter; not used.</param>
		protected void Page_Load(object sender, EventArgs e)
		{
			// Runs before the IsPostBack check, so the headers are localized on postbacks as well
			// as on the first load.
			Localization.LocalizeGridView(ref this.RightGridView, this.LocalResourceFile);

			if (!this.IsPostBack)
			{
				// Hides the module for anonymous requests, but the table below is still built
				// either way.
				this.Visible = this.Request.IsAuthenticated;

				DataTable table = new DataTable();
				table.Columns.Add("Name");
				table.Columns.Add("Code");

				RightController rightController = new RightController();
				RightDefinitionController rightDefinitionController = new RightDefinitionController();

				foreach (Right right in rightController.GetRightsByUser(this.UserId))
				{
					// One definition lookup per right: the definition supplies the name and the
					// right supplies the code.
					RightDefinition rightDefinition = rightDefinitionController.GetRightDefinition(right.RightDefinitionID);

					DataRow row = table.NewRow();
					row["Name"] = ContentLocale.GetValue(rightDefinition.Name);
					row["Code"] = right.Code;
					table.Rows.Add(row);
				}

				this.RightGridView.DataSource = table;
				this.RightGridView.DataBind();
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets the module actions.
		/// </summary>
		public DotNetNuke.Entities.Modules.Actions.ModuleActionCollection ModuleActions
		{
			get
			{
				// Builds a new empty collection on each access, so the module adds nothing to the
				// DNN action menu.
				DotNetNuke.Entities.Modules.Actions.ModuleActionCollection actions = new DotNetNuke.Entities.Modules.Actions.ModuleActionCollection();
				return actions;
			}
		}
		#endregion
	}
}
