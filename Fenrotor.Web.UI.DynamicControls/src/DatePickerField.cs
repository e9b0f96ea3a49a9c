/*
 * Same content as DateField under a datePicker root. The constructor accepts any root name.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class DatePickerField : DateField
	{
		public DatePickerField()
			: base()
		{
		}

		public DatePickerField(XElement xField)
			: base(xField)
		{
		}

		public new XElement ToXElement()
		{
			XElement xField = new XElement("datePicker",
				base.ToXElement().Elements()
				);

			return xField;
		}
	}
}
