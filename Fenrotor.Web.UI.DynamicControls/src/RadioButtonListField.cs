/*
 * Adds a repeat direction to ListField, defaulting to Vertical.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class RadioButtonListField : ListField
	{

		public RadioButtonListField()
			: base()
		{
			this.RepeatDirection = "Vertical";
		}

		public RadioButtonListField(XElement xField)
			: base(xField)
		{
			this.RepeatDirection = "Vertical";

			if (xField != null)
			{
				// Unlike CheckBoxListField, repeatDirection is required here. Vertical remains
				// only for a null xField.
				this.RepeatDirection = xField.Element("repeatDirection").Value;
			}
		}

		public string RepeatDirection { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("radioButtonList",
				base.ToXElement().Elements(),
				new XElement("repeatDirection", RepeatDirection)
				);

			return xField;
		}
	}
}
