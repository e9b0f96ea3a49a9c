/*
 * Holds an ID and a text string, and writes them under a literal root.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class LiteralField : Field
	{
		public LiteralField()
			: base()
		{
		}

		public LiteralField(XElement xField)
			: base(xField)
		{
			if (xField != null)
			{
				// The text element is required. If it is missing, reading Value throws.
				this.Text = xField.Element("text").Value;
			}
		}

		public string Text { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("literal",
				base.ToXElement().Elements(),
				new XElement("text", this.Text)
				);

			return xField;
		}
	}
}
