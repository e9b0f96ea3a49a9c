/*
 * Asks a channel to list a new Product for a Store, tagged with its internal ID.
 */
namespace Fenrotor.Channel
{
	public class InsertProductRequest
	{
		public string InternalID { get; set; }
		public Store Store { get; set; }
		public Product Product { get; set; }
	}
	
}
