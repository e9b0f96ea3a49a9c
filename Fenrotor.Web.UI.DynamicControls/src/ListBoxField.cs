/*
 * Adds a selection mode string to ListField, defaulting to Single.
 */
using System;
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class ListBoxField : ListField
	{
		public ListBoxField()
			: base()
		{
			this.SelectionMode = "Single";
		}

		public ListBoxField(XElement xField)
			: base(xField)
		{
			this.SelectionMode = "Single";

			if (xField != null)
			{
				// selectionMode must exist whenever xField is given. The Single default survives
				// only a null xField.
				this.SelectionMode = xField.Element("selectionMode").Value;
			}
		}

		public string SelectionMode { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("listBox",
				base.ToXElement().Elements(),
				new XElement("selectionMode", SelectionMode)
				);

			return xField;
		}
	}
}
