/*
 * Asks a channel to publish a batch of channel products for one Store.
 */
using System.Collections.Generic;


namespace Fenrotor.Channel
{
	public class PublishProductsRequest
	{
		public Store Store { get; set; }
		public List<ChannelProduct> ChannelProducts { get; set; } = new List<ChannelProduct>();
	}
	
}
