/*
 * Extends the purchase response with an authorization code, which starts empty and can be seeded
 * from an existing purchase response.
 */
namespace Fenrotor.Gateway
{
	public class AuthorizationResponse : PurchaseResponse
	{
		//Authorization Code
		private string authorizationCode = "";
		public string AuthorizationCode
		{
			get { return authorizationCode; }
			set { authorizationCode = value; }
		}

		public AuthorizationResponse()
		{
		}

		/// <summary>
		/// Copies the listed purchase response fields into this object, while AuthorizationCode
		/// keeps its empty default and has to be set separately.
		/// </summary>
		public AuthorizationResponse(PurchaseResponse resp)
		{
			AvsResponseCode = resp.AvsResponseCode;
			CvvResponseCode = resp.CvvResponseCode;
			DetailedResponse = resp.DetailedResponse;
			Message = resp.Message;
			PaymentFormPost = resp.PaymentFormPost;
			PaymentHint = resp.PaymentHint;
			PaymentNumber = resp.PaymentNumber;
			PaymentRedirectUrl = resp.PaymentRedirectUrl;
			PaymentTarget = resp.PaymentTarget;
			ProfileNumber = resp.ProfileNumber;
			ReferenceID = resp.ReferenceID;
			ResponseCode = resp.ResponseCode;
			Token = resp.Token;
			TransactionID = resp.TransactionID;
		}
	}
}
