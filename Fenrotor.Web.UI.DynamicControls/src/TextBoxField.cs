/*
 * Describes a text box: its data type, text mode, wrapping, optional length and value bounds, and
 * initial text, stored as XML under a textBox root. The XML constructor reads dataType, text,
 * textMode and wrap unconditionally, so any XML passed in must include all four.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class TextBoxField : InputField
	{
		public TextBoxField()
			: base()
		{
			this.DataType = "String";
			this.TextMode = "SingleLine";
			this.Wrap = true;
		}

		public TextBoxField(XElement xField)
			: base(xField)
		{
			this.DataType = "String";
			this.TextMode = "SingleLine";
			this.Wrap = true;

			if (xField != null)
			{
				this.AutoPostBack = xField.Element("autoPostBack") != null && bool.Parse(xField.Element("autoPostBack").Value);
				this.CausesValidation = xField.Element("causesValidation") != null && bool.Parse(xField.Element("causesValidation").Value);
				this.DataType = xField.Element("dataType").Value;
				
				// The three optional settings are read only when XUtil.IsNullOrEmpty returns false
				// for the element. Otherwise they stay null.
				if (!XUtil.IsNullOrEmpty(xField.Element("maxLength")))
						this.MaxLength = int.Parse(xField.Element("maxLength").Value);
				
				if (!XUtil.IsNullOrEmpty(xField.Element("minValue")))
						this.MinValue = xField.Element("minValue").Value;
					
				if (!XUtil.IsNullOrEmpty(xField.Element("maxValue")))
						this.MaxValue = xField.Element("maxValue").Value;
				
				// The initial text is the first child element inside text, handled the same way as
				// InputField's Label.
				this.Text = xField.Element("text").Elements().FirstOrDefault();
				this.TextMode = xField.Element("textMode").Value;
				// wrap must hold a value bool.Parse accepts. ToXElement writes it as true or
				// false.
				this.Wrap = bool.Parse(xField.Element("wrap").Value);
			}
		}

		public bool AutoPostBack { get; set; }
		public bool CausesValidation { get; set; }
		public string DataType { get; set; }
		public XElement Text { get; set; }
		public string TextMode { get; set; }
		public int? MaxLength { get; set; }
		public string MinValue { get; set; }
		public string MaxValue { get; set; }
		public bool Wrap { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("textBox",
				new XElement("autoPostBack", this.AutoPostBack),
				new XElement("causesValidation", this.CausesValidation),
				new XElement("dataType", this.DataType),
				base.ToXElement().Elements(),
				new XElement("maxLength", this.MaxLength),
				new XElement("minValue", this.MinValue),
				new XElement("maxValue", this.MaxValue),
				new XElement("text", this.Text),
				new XElement("textMode", this.TextMode),
				new XElement("wrap", this.Wrap)
			);

			return xField;
		}
	}
}
