/*
 * Base for list-style fields. It holds the postback flags and an ordered list of ListItemField
 * entries, and converts them to and from a listItems block inside the InputField XML. Subclasses
 * rename the root and may append their own settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class ListField : InputField
	{
		public ListField()
			: base()
		{
			this.AutoPostBack = false;
			this.CausesValidation = false;
			this.ListItems = new List<ListItemField>();
		}

		public ListField(XElement xField)
			: base(xField)
		{
			this.AutoPostBack = false;
			this.CausesValidation = false;
			this.ListItems = new List<ListItemField>();

			if (xField != null)
			{
				this.AutoPostBack = xField.Element("autoPostBack") != null && bool.Parse(xField.Element("autoPostBack").Value);
				this.CausesValidation = xField.Element("causesValidation") != null && bool.Parse(xField.Element("causesValidation").Value);

				// listItems is required when xField is present, though it may be empty. Each
				// listItem must carry name, value and selected elements, or reading throws.
				foreach (XElement xListItem in xField.Element("listItems").Elements("listItem"))
				{
					ListItemField listItem = new ListItemField(xListItem.Element("name").Elements().FirstOrDefault(), xListItem.Element("value").Value);
					listItem.Selected = bool.Parse(xListItem.Element("selected").Value);

					this.ListItems.Add(listItem);
				}
			}
		}

		public bool AutoPostBack { get; set; }
		public bool CausesValidation { get; set; }
		public List<ListItemField> ListItems { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("list",
				new XElement("autoPostBack", this.AutoPostBack),
				new XElement("causesValidation", this.CausesValidation),
				base.ToXElement().Elements(),
				new XElement("listItems",
					from li in this.ListItems
					select new XElement("listItem",
						new XElement("name", li.Name),
						new XElement("value", li.Value),
						new XElement("selected", li.Selected))
				)
			);

			return xField;
		}
	}
}
