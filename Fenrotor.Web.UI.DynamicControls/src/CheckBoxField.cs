/*
 * Holds a check box's postback, validation and checked flags plus its caption, and converts them
 * to and from XML. Its own settings sit beside the InputField children under one checkBox element.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class CheckBoxField : InputField
	{
		public CheckBoxField()
			: base()
		{
			this.AutoPostBack = false;
			this.CausesValidation = false;
			this.Checked = false;
		}

		public CheckBoxField(XElement xField)
			: base(xField)
		{
			// Defaults are repeated here because this constructor chains to base(xField), not to
			// the parameterless one. A null xField keeps these defaults.
			this.AutoPostBack = false;
			this.CausesValidation = false;
			this.Checked = false;

			if (xField != null)
			{
				// A missing element yields false. A value bool.Parse cannot read throws
				// FormatException. Written values are true or false, which parse back.
				this.AutoPostBack = xField.Element("autoPostBack") != null && bool.Parse(xField.Element("autoPostBack").Value);
				this.CausesValidation = xField.Element("causesValidation") != null && bool.Parse(xField.Element("causesValidation").Value);
				this.Checked = xField.Element("checked") != null && bool.Parse(xField.Element("checked").Value);
				// A null Text is written as an empty text element, which reads back as an empty
				// string.
				this.Text = xField.Element("text") == null ? null : xField.Element("text").Value;
			}
		}

		public bool AutoPostBack { get; set; }
		public bool CausesValidation { get; set; }
		public bool Checked { get; set; }
		public string Text { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("checkBox",
				new XElement("autoPostBack", this.AutoPostBack),
				new XElement("causesValidation", this.CausesValidation),
				new XElement("checked", Checked),
				new XElement("text", Text),
				base.ToXElement().Elements()
			);

			return xField;
		}
	}
}
