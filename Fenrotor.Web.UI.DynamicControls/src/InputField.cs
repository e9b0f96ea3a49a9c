/*
 * Adds the layout, label, required and validator settings shared by the input-style fields, and
 * nests Field's id among its own children. Label and ValidatorText are whole XML elements rather
 * than strings, each stored as the single child inside its wrapper element, so markup survives a
 * round trip. Subclasses call base.ToXElement().Elements() and keep only the children, so the
 * input root name written here never reaches their output.
 */
using System.Linq;
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class InputField : Field
	{
		public InputField()
			: base()
		{
			this.InputControlHeight = "";
			this.InputControlWidth = "";
			this.Label = null;
			this.Required = false;
			this.ValidatorText = null;
		}

		public InputField(XElement xField)
			: base(xField)
		{
			this.InputControlHeight = "";
			this.InputControlWidth = "";
			this.Label = null;
			this.Required = false;
			this.ValidatorText = null;

			if (xField != null)
			{
				this.InputControlHeight = xField.Element("inputControlHeight") == null ? "" : xField.Element("inputControlHeight").Value;
				this.InputControlWidth = xField.Element("inputControlWidth") == null ? "" : xField.Element("inputControlWidth").Value;
				// Only the first child element is kept. Bare text or an empty label gives null,
				// which ToXElement writes back as an empty element.
				this.Label = xField.Element("label") == null ? null : xField.Element("label").Elements().FirstOrDefault();
				this.Required = xField.Element("required") != null && bool.Parse(xField.Element("required").Value);
				this.ValidatorText = xField.Element("validatorText") == null ? null : xField.Element("validatorText").Elements().FirstOrDefault();
			}
		}

		public XElement Label { get; set; }
		public bool Required { get; set; }
		public string InputControlHeight { get; set; }
		public string InputControlWidth { get; set; }
		public XElement ValidatorText { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("input",
				base.ToXElement().Elements(),
				new XElement("inputControlHeight", this.InputControlHeight),
				new XElement("inputControlWidth", this.InputControlWidth),
				new XElement("label", this.Label),
				new XElement("required", this.Required),
				new XElement("validatorText", this.ValidatorText)
				);

			return xField;
		}
	}
}
