/*
 * Request naming, by external ID, the product a channel should delete.
 */
namespace Fenrotor.Channel
{
	public class DeleteProductRequest
	{
		public string ExternalID { get; set; }
	}
}
