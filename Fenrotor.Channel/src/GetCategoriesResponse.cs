/*
 * Result of a category lookup: a response code, detail and message text, and the categories
 * returned.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Channel
{
	[Serializable]
	public class GetCategoriesResponse
	{
		/// <summary>
		/// False until a code below Declined (100) is set. For example, the default GatewayError
		/// (200) gives false and Approved (1) gives true.
		/// </summary>
		public bool Approved { get { return this.ResponseCode < ResponseCodeType.Declined; } }
		
		private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		public ResponseCodeType ResponseCode {
			get { return this.responseCode; }
			set { this.responseCode = value; }
		}
		
		private String detailedResponse = "";
		public String DetailedResponse {
			get { return this.detailedResponse; }
			set { this.detailedResponse = value; }
		}
		
		private String message = "";
		public String Message {
			get { return this.message; }
			set { this.message = value; }
		}
		
		/// <summary>
		/// Starts as an empty list, so a failed call still yields zero categories rather than null,
		/// unless the setter assigns null.
		/// </summary>
		private List<Category> categories = new List<Category>();
		public List<Category> Categories {
			get { return this.categories; }
			set { this.categories = value; }
		}
	}
	
}
