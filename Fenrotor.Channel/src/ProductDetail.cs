/*
 * Holds one XML element named TabUrl for a product or variant.
 */
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	public class ProductDetail
	{
		public XElement TabUrl { get; set; }
	}
	
}
