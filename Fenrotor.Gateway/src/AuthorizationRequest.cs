/*
 * Authorization requests reuse every purchase request member without adding any of their own.
 */
namespace Fenrotor.Gateway
{
	public class AuthorizationRequest : PurchaseRequest
	{
		public AuthorizationRequest()
		{
		}
	}
}
