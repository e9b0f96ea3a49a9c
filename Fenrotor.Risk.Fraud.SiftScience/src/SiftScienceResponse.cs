/*
 * Common JSON reply shape with status and error_message. The provider parses successful label and
 * order replies into it and copies ErrorMessage into the generic Message, while Status is parsed
 * but never tested.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;

	/// <summary>
	/// http://siftscience.com/docs/rest-api
	/// </summary>
	[Serializable]
	[DataContract]
	public class SiftScienceResponse
	{
		/// <summary>
		/// HTTP status code
		/// </summary>
		[DataMember(Name = "status")]
		public int Status { get; set; } 

		/// <summary>
		/// HTTP status message
		/// </summary>
		[DataMember(Name = "error_message")]
		public string ErrorMessage { get; set; }

		public SiftScienceResponse()
		{
		}
	}
}
