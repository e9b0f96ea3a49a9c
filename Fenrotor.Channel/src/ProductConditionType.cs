/*
 * Item condition codes numbered from 1 to 7, so a default value of 0 matches no member.
 */
using System;

namespace Fenrotor.Channel
{
	[Serializable]
	public enum ProductConditionType
	{
		New = 1,
		Refurbished = 2,
		Used = 3,
		VeryGood = 4,
		Good = 5,
		Acceptable = 6,
		Defective = 7
	}
	
}
