/*
 * Manufacturer whose name is held as an XML element.
 */
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	public class Manufacturer
	{
		public XElement Name { get; set; }
	}
	
}
