/*
 * Adds nothing to ListField. It only renames the root element to dropDownList when writing, and it
 * reads through ListField unchanged.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class DropDownListField : ListField
	{
		public DropDownListField()
			: base()
		{
		}

		public DropDownListField(XElement xField)
			: base(xField)
		{
		}

		public new XElement ToXElement()
		{
			XElement xField = new XElement("dropDownList",
				base.ToXElement().Elements()
				);

			return xField;
		}
	}
}
