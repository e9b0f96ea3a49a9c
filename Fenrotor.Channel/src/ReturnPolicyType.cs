/*
 * Return policy codes numbered from 1, from no return to exchange.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public enum ReturnPolicyType
	{
		NoReturn = 1,
		FullRefund = 2,
		PartialRefund = 3,
		Exchange = 4,
	}
	
}
