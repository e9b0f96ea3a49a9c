/*
 * Result codes spaced by hundreds; responses treat any value below Declined as approved.
 */
namespace Fenrotor.Channel
{
	public enum ResponseCodeType
	{
		Approved = 1,
		Declined = 100,
		GatewayError = 200,
		NetworkError = 300,
	}
	
}
