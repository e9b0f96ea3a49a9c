namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;
	
	[Serializable]
	[DataContract]
	public class SiftScienceLabelRequest
	{
		/// <summary>
		/// Your REST API key 
		/// </summary>
		[DataMember(Name = "$api_key")]
		public string APIKey { get; set; } 
 
		/// <summary>
		/// True if the user has committed an online abuse, Boolean. 
		/// </summary>
		[DataMember(Name = "$is_bad")]
		public bool IsBad { get; set; } 
 
		/// <summary>
		/// Actual dollar value lost to abuse in currency micros, eg for $1.00 USD, the amount would be 1000000, Long. 
		/// </summary>
		[DataMember(Name = "value")]
		public long Value { get; set; } 
 
		/// <summary>
		/// The categories of abuse for which you are labeling the user as bad. Currently this property is read only, it is included in the response of the Get User’s Score API. Future versions will allow for signals reasons to be provided as well. 
		/// </summary>
		[DataMember(Name = "$reasons")]
		public List<string> Reasons { get; set; } 
 
		/// <summary>
		/// An optional string parameter for storing comments about the label decision. 
		/// </summary>
		[DataMember(Name = "$description")]
		public string Description { get; set; }

		public SiftScienceLabelRequest()
		{
		}
	}
}
