/*
 * Moves each row of a pre-built dynamic form table into the matching list view data item as it is
 * created, splitting row N's captions, validators and inputs into that item's three placeholders.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
	using System;
	using System.Collections.Generic;
	using System.Net.Mail;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Fenrotor;
	using Fenrotor.Business.Fenrotor.SolmeTec;
	using Fenrotor.Security.Cryptography;
	using Fenrotor.Web.UI;
	using Fenrotor.Web.UI.WebControls;
	using DotNetNuke.UI.Utilities;

	public partial class Display : StorefrontPortalModuleBase
	{
		protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
		{
			// Only data items are filled, and only when the code is a dynamic form whose control
			// has a first child holding the table.
			if(e.Item.ItemType == ListViewItemType.DataItem && dynamicFormCode != null && dynamicFormCode.Type == CodeType.DynamicForm && dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
			{
				PlaceHolder dynamicFormLabel = (PlaceHolder)e.Item.FindControl("DynamicFormLabel");
				PlaceHolder dynamicFormEntry = (PlaceHolder)e.Item.FindControl("DynamicFormEntry");
				PlaceHolder dynamicFormValidator = (PlaceHolder)e.Item.FindControl("DynamicFormValidator");

				List<Control> labelControls = new List<Control>();
				List<Control> validatorControls = new List<Control>();
				List<Control> entryControls = new List<Control>();

				foreach(Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
				{
					// An exact type match is needed because validators derive from Label and would
					// otherwise be taken as captions.
					if(control.GetType() == typeof(Label))
					{
						labelControls.Add(control);
					}
					else if(control is BaseValidator)
					{
						validatorControls.Add(control);
					}
				}

				foreach(Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
				{
					entryControls.Add(control);
				}

				// Adding a control to a placeholder detaches it from its table cell, so the
				// controls are gathered into lists first rather than moved while their cell is
				// being enumerated.
				foreach(Control control in labelControls)
				{
					dynamicFormLabel.Controls.Add(control);
				}

				foreach(Control control in validatorControls)
				{
					dynamicFormValidator.Controls.Add(control);
				}

				foreach(Control control in entryControls)
				{
					dynamicFormEntry.Controls.Add(control);
				}
			}
		}
	}
}
