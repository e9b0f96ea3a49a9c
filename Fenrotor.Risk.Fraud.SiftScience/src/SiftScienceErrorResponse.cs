/*
 * Error body read from a failed HTTP call: the provider parses the WebException's response stream
 * into it and copies only the inherited ErrorMessage into the result's Message.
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
	public class SiftScienceErrorResponse : SiftScienceResponse
	{
		/// <summary>
		/// Your unique customer ID
		/// </summary>
		[DataMember(Name = "user_id")]
		public string UserID { get; set; }

		public SiftScienceErrorResponse()
			: base()
		{
		}
	}
}
