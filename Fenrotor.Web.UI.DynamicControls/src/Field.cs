/*
 * Root of the field types, holding only an ID. Subclasses hide ToXElement with new rather than
 * overriding it, so a Field-typed reference serializes just the id.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class Field
	{
		public Field()
		{
			this.ID = "";
		}

		public Field(XElement xField)
		{
			if (xField != null)
			{
				this.ID = xField.Element("id").Value;
			}
		}

		public string ID { get; set; }
		public XElement ToXElement()
		{
			XElement xField = new XElement("input",
				new XElement("id", this.ID)
				);

			return xField;
		}
	}
}
