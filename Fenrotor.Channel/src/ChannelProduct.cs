/*
 * Pairs a Product with its internal ID, plus the external ID and XML data it has on a channel.
 */
using System;
using System.Xml.Linq;

namespace Fenrotor.Channel
{
	[Serializable]
	public class ChannelProduct
	{
		public string InternalID { get; set; }
		public string ExternalID { get; set; }
		public Product Product { get; set; }
		public XElement ExternalData { get; set; }
	}
	
}
