/*
 * Names one product on a channel by its external ID and XML data.
 */
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	public class GetProductRequest
	{
		public string ExternalID { get; set; }
		public XElement ExternalData { get; set; }
	}
}
