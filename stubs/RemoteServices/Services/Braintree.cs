// Stands in for the Braintree GraphQL API (POST /graphql, JSON {query, variables} in,
// {data:{<mutation>:...}} or {errors:[{message}]} out). The mutation is told by its name in the
// query: createClientToken, authorizePaymentMethod, chargePaymentMethod, captureTransaction,
// refundTransaction, reverseTransaction, createCustomer, vaultPaymentMethod,
// deletePaymentMethodFromSingleUseToken. A payment method id is a vaulted id, or a nonce: the
// sandbox's fixed nonces "fake-valid-nonce" (card 4111111111111111) and
// "fake-processor-declined-visa-nonce" (card 4000000000000002), or "fake-nonce-<card number>".
// Called by BraintreeProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class Braintree : Service
    {
        protected override string[] Hosts => new[] { "api.sandbox.braintreegateway.com", "api.braintreegateway.com" };

        public override Response Answer(Request request)
        {
            // Request headers are never looked at, so a call without credentials or a
            // Braintree-Version header is answered, whereas the real GraphQL API refuses such a
            // request.
            if (request.Path != "/graphql" || request.Method != "POST") return null;
            var json = new JavaScriptSerializer();
            var body = json.Deserialize<Dictionary<string, object>>(request.Body);
            string query = (string)body["query"];
            var variables = body.TryGetValue("variables", out object v) && v != null ? (Dictionary<string, object>)v : new Dictionary<string, object>();
            var input = variables.TryGetValue("transactionInput", out object ti) && ti != null ? (Dictionary<string, object>)ti : new Dictionary<string, object>();
            decimal amount = Book.Amount(input.TryGetValue("amount", out object a) ? a as string : null);
            string id = variables.TryGetValue("id", out object i) ? i as string : null;
            string error;
            foreach (string mutation in new[] { "createClientToken", "authorizePaymentMethod", "chargePaymentMethod", "captureTransaction", "refundTransaction", "reverseTransaction", "createCustomer", "vaultPaymentMethod", "deletePaymentMethodFromSingleUseToken" })
            {
                if (!query.Contains(mutation)) continue;
                switch (mutation)
                {
                    case "createClientToken":
                        return Data(json, mutation, new { clientToken = "client-token-" + Book.NewId() });
                    case "authorizePaymentMethod":
                    case "chargePaymentMethod":
                        bool charge = mutation == "chargePaymentMethod";
                        if (Card((string)variables["paymentMethodId"]) == null) return Errors(json, "Unknown or expired payment_method_nonce.");
                        Transaction t = Book.Charge(Card((string)variables["paymentMethodId"]), amount, charge);
                        return Data(json, mutation, new { transaction = new { id = t?.Id ?? Book.NewId("D"), status = t == null ? "PROCESSOR_DECLINED" : charge ? "SUBMITTED_FOR_SETTLEMENT" : "AUTHORIZED" } });
                    case "captureTransaction":
                        error = Book.Capture(id, amount);
                        return error != null ? Errors(json, error) : Data(json, mutation, new { transaction = new { id = Book.Find(id).Id, status = "SUBMITTED_FOR_SETTLEMENT" } });
                    case "refundTransaction":
                        error = Book.Refund(id, amount);
                        return error != null ? Errors(json, error) : Data(json, mutation, new { refund = new { id = Book.NewId("R"), status = "SETTLEMENT_PENDING" } });
                    case "reverseTransaction":
                        error = Book.Void(id);
                        return error != null ? Errors(json, error) : Data(json, mutation, new { reversal = new { id = Book.Find(id).Id, status = "VOIDED" } });
                    case "createCustomer":
                        return Data(json, mutation, new { customer = new { id = Book.NewId("C") } });
                    case "vaultPaymentMethod":
                        string card = Card((string)variables["paymentMethodNonce"]);
                        if (card == null) return Errors(json, "Unknown or expired payment_method_nonce.");
                        string vaulted = Book.Store(null, card);
                        return Data(json, mutation, new { paymentMethod = new { id = vaulted, details = new { __typename = "CreditCardDetails", bin = card.Substring(0, 6), last4 = card.Substring(card.Length - 4) } } });
                    case "deletePaymentMethodFromSingleUseToken":
                        return Book.Forget(id) ? Data(json, mutation, new { clientMutationId = (string)null }) : Errors(json, "Payment method not found.");
                }
            }
            return Errors(json, "Unsupported operation.");
        }

        /// <summary>The card a payment method id stands for: a vaulted id or a nonce.</summary>
        static string Card(string paymentMethod)
        {
            switch (paymentMethod)
            {
                case "fake-valid-nonce": return "4111111111111111";
                case "fake-processor-declined-visa-nonce": return "4000000000000002";
            }
            return paymentMethod != null && paymentMethod.StartsWith("fake-nonce-") ? paymentMethod.Substring(11) : Book.Stored(paymentMethod);
        }

        static Response Data(JavaScriptSerializer json, string mutation, object value)
        {
            return Response.Json(json.Serialize(new { data = new Dictionary<string, object> { { mutation, value } }, extensions = new { requestId = System.Guid.NewGuid() } }));
        }

        static Response Errors(JavaScriptSerializer json, string message)
        {
            return Response.Json(json.Serialize(new { errors = new[] { new { message } }, extensions = new { requestId = System.Guid.NewGuid() } }));
        }
    }
}
