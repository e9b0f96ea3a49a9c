/*
 * Reply to the score request, which adds user_id and score to the common fields. GetFraudScore
 * copies Score unchanged and also inverts it onto a 0-to-100 scale, so a higher normalized value
 * means lower predicted risk.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;

	/// <summary>
	/// https://siftscience.com/developers/reference/api/users/get-score-for-user/
	/// </summary>
	[Serializable]
	[DataContract]
	public class SiftScienceScoreResponse : SiftScienceResponse
	{
		/// <summary>
		/// The user_id of the specified user. 
		/// </summary>
		[DataMember(Name = "user_id")]
		public string UserID { get; set; }

		/// <summary>
		/// The Sift Score: a score from 0 to 1 that represents our predicted likelihood that a user is a bad user.
		/// </summary>
		[DataMember(Name = "score")]
		public decimal Score { get; set; } 
 
		public SiftScienceScoreResponse()
		{
		}
	}
}
