/*
 * Stores an auto-postback flag and a list of dates, and converts them to and from XML. The
 * invariant culture is used both when writing and when parsing, so the date text reads back the
 * same whatever the server's culture.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System;
using System.Globalization;

namespace Fenrotor.Web.UI.DynamicControls
{
	public class DateField : InputField
	{
		public DateField()
			: base()
		{
			this.AutoPostBack = false;
			this.SelectedDates = new List<DateTime>();
		}

		public DateField(XElement xField)
			: base(xField)
		{
			this.AutoPostBack = false;
			this.SelectedDates = new List<DateTime>();

			if (xField != null)
			{
				this.AutoPostBack = xField.Element("autoPostBack") != null && bool.Parse(xField.Element("autoPostBack").Value);

				if (xField.Element("selectedDates") != null)
				{
					foreach (XElement xSelectedDate in xField.Element("selectedDates").Elements("selectedDate"))
					{
						// Empty selectedDate entries are skipped. Any other text that
						// DateTime.Parse cannot read throws FormatException.
						if(!string.IsNullOrEmpty(xSelectedDate.Value))
							this.SelectedDates.Add(DateTime.Parse(xSelectedDate.Value, CultureInfo.InvariantCulture));
					}
				}
			}
		}

		public bool AutoPostBack { get; set; }
		public List<DateTime> SelectedDates { get; set; }

		public new XElement ToXElement()
		{
			XElement xField = new XElement("date",
				new XElement("autoPostBack", AutoPostBack),
				base.ToXElement().Elements(),
				new XElement("selectedDates", from date in SelectedDates
											  select new XElement("selectedDate", date.ToString(CultureInfo.InvariantCulture)))
				);

			return xField;
		}
	}
}
