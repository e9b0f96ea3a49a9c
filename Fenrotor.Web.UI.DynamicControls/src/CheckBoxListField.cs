/*
 * Adds a repeat direction to ListField's XML, defaulting to Vertical.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class CheckBoxListField : ListField
	{
		public CheckBoxListField()
			: base()
		{
			this.RepeatDirection = "Vertical";
		}

		public CheckBoxListField(XElement xField)
			: base(xField)
		{
			this.RepeatDirection = "Vertical";

			if (xField != null)
			{
				// Unlike RadioButtonListField, a missing repeatDirection falls back to Vertical
				// instead of throwing.
				this.RepeatDirection = xField.Element("repeatDirection") == null ? "Vertical" : xField.Element("repeatDirection").Value;
			}
		}

		public string RepeatDirection { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("checkBoxList",
				base.ToXElement().Elements(),
				new XElement("repeatDirection", RepeatDirection)
				);

			return xField;
		}
	}
}
