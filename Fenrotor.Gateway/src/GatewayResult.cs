namespace Fenrotor.Gateway
{
	/// <summary>
	///     The flag values gateways pass back in place of true and false.
	/// </summary>
	public static class GatewayResult
	{
		public const string TRUE = "1";
		public const string FALSE = "0";
	}
}
