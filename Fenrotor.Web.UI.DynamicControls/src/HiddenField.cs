/*
 * Holds an ID and a string value, and writes them under a hidden root.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class HiddenField : Field
	{
		public HiddenField()
			: base()
		{
		}

		public HiddenField(XElement xField)
			: base(xField)
		{
			if (xField != null)
			{
				// The value element is required. Without it, Element returns null and reading
				// Value throws.
				this.Value = xField.Element("value").Value;
			}
		}

		public string Value { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("hidden",
				base.ToXElement().Elements(),
				new XElement("value", this.Value)
				);

			return xField;
		}
	}
}
