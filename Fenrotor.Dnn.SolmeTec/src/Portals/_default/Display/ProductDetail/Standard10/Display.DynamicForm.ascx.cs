/*
 * Moves the controls of a dynamically built form into the placeholders of a ListView, one table
 * row per data item, so the form renders through the ListView's item template. For each created
 * data item, the handler reads the row whose index equals the item's DataItemIndex from the first
 * child of dynamicFormControl, which must be an HtmlTable. It splits that row's first cell into
 * labels and validators and moves all of its second cell. dynamicFormCode and dynamicFormControl
 * must be set before items are created, or the handler does nothing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using Newtonsoft.Json;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.UI.Utilities;
using Fenrotor.Globalization;
using Fenrotor.Text;
using Fenrotor.Globalization.Validation;
using Fenrotor.Dnn;
using DotNetNuke.Services.Localization;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Math.Units;
using Fenrotor.Shipping;
using DotNetNuke.Entities.Users;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard10
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region Protected Events
	
		protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
		{
			// Non-data items are skipped because only a ListViewDataItem has the DataItemIndex
			// that picks a table row.
			if (e.Item.ItemType == ListViewItemType.DataItem && this.dynamicFormCode != null && this.dynamicFormCode.Type == CodeType.DynamicForm && this.dynamicFormControl != null && this.dynamicFormControl.Controls.Count > 0)
			{
				var dynamicFormListViewItemLabelPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormListViewItemLabelPlaceHolder");
				var dynamicFormListViewItemCheckBoxPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormListViewItemCheckBoxPlaceHolder");
				var dynamicFormListViewItemFieldPlaceHolder = (PlaceHolder)e.Item.FindControl("DynamicFormListViewItemFieldPlaceHolder");

				// Controls are gathered first because adding a control to a new parent removes it
				// from its old Controls collection, which would break the enumeration.
				var mainLabels = new List<Control>();
				var mainValidatorControls = new List<Control>();
				var mainFields = new List<Control>();

				foreach (Control mainControl in ((HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
				{
					// An exact type check is used because BaseValidator derives from Label, so an
					// is test would also count validators as labels.
					if (mainControl.GetType() == typeof(Label))
					{
						mainLabels.Add(mainControl);
					}
					else if (mainControl is BaseValidator)
					{
						mainValidatorControls.Add(mainControl);
					}
				}

				// Every control in the second cell moves, whatever its type.
				foreach (Control mainControl in ((HtmlTable)this.dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
				{
					mainFields.Add(mainControl);
				}

				foreach (Control mainLabel in mainLabels)
				{
					dynamicFormListViewItemLabelPlaceHolder.Controls.Add(mainLabel);
				}

				foreach (Control mainValidatorControl in mainValidatorControls)
				{
					dynamicFormListViewItemCheckBoxPlaceHolder.Controls.Add(mainValidatorControl);
				}

				foreach (Control mainControl in mainFields)
				{
					dynamicFormListViewItemFieldPlaceHolder.Controls.Add(mainControl);
				}
			}
		}

		#endregion
		
		#region Constructor
		public Display()
		{
			// Both gallery lists start empty so later code can add to them without null checks.
			this.displayGalleries = new List<Gallery>();
			this.detailedGalleries = new List<Gallery>();
		}
		#endregion
	}
}
