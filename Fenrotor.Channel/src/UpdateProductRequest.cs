/*
 * Asks a channel to update a listed product, naming it by both internal and external ID, with the
 * Store and new Product data.
 */
namespace Fenrotor.Channel
{
	public class UpdateProductRequest
	{
		public string InternalID { get; set; }
		public string ExternalID { get; set; }
		public Store Store { get; set; }
		public Product Product { get; set; }
	}
	
}
