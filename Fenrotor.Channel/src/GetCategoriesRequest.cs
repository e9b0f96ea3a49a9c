/*
 * Asks a channel for the categories of the site given by SiteID.
 */
namespace Fenrotor.Channel
{
	public class GetCategoriesRequest
	{
		public string SiteID { get; set; }
	}
	
}
