/*
 * Listing format codes for a Product: fixed price, auction or advertisement.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	[Flags]
	public enum ProductListingType
	{
		Fixed = 1,
		Auction = 2,
		Advertisement = 3,
	}
}
