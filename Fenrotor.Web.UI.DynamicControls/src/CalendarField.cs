/*
 * Serializes exactly like DateField but under a calendar root, and reads through DateField's
 * constructor, which never checks the root name.
 */
using System.Xml.Linq;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class CalendarField : DateField
	{
		public CalendarField()
			: base()
		{
		}

		public CalendarField(XElement xField)
			: base(xField)
		{
		}

		public new XElement ToXElement()
		{
			XElement xField = new XElement("calendar",
				base.ToXElement().Elements()
				);

			return xField;
		}
	}
}
