/*
 * Asks a channel for the shipping methods of the site given by SiteID.
 */
namespace Fenrotor.Channel
{
	public class GetShippingMethodsRequest
	{
		public string SiteID { get; set; }
	}
}
