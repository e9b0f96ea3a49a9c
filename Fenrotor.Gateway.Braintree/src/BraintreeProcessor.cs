/*
 * Adapts the generic Processor contract to Braintree's GraphQL API. Each operation builds an
 * anonymous object holding a mutation string and its variables, serializes it to JSON with
 * Newtonsoft, and posts it through NetUtil.HttpWebPost, passing the public and private keys, the
 * configured timeout and a fixed Braintree-Version header. The JSON reply is deserialized into an
 * anonymous template of the same shape, mapped to Approved or Declined from the errors array and
 * the returned status, and kept as escaped text inside a BraintreeResponse XML element. Exceptions
 * become Failed responses carrying the exception message. The only state is the endpoint and keys
 * set in the constructor; CreatePayment makes two calls in order, and UpdatePayment runs
 * DeletePayment and then CreatePayment.
 */
using System;
using System.Xml.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Timers;
using Newtonsoft.Json;
using Fenrotor.Net;
using Fenrotor.Gateway;

namespace Fenrotor.Gateway.Braintree
{
    /// <summary>
    /// Each public operation makes its own self-contained gateway call or calls, so instances carry
    /// no per-call state beyond the fields set at construction.
    /// </summary>
    public class BraintreeProcessor : Processor
    {
        /// <summary>
        /// Chosen once in the constructor; it only decides which endpoint gatewayUrl holds.
        /// </summary>
        bool testMode = false;
        /// <summary>
        /// GraphQL endpoint every request is posted to, either the sandbox or the live one
        /// depending on testMode.
        /// </summary>
        string gatewayUrl = "";
        /// <summary>
        /// Passed as the first credential argument of every HttpWebPost call.
        /// </summary>
        string publicKey = "";
        /// <summary>
        /// Passed as the second credential argument of every HttpWebPost call, next to publicKey.
        /// </summary>
        string privateKey = "";

        /// <summary>
        /// Convenience overload that forwards to the full constructor with a timeout of 60000,
        /// which later reaches HttpWebPost unchanged.
        /// </summary>
        public BraintreeProcessor(bool testMode, string publicKey, string privateKey) : this(testMode, publicKey, privateKey, 60000)
        {

        }

        /// <summary>
        /// Sets the advertised capabilities, picks the endpoint, stores the credentials and
        /// timeout, and adjusts the process TLS settings.
        /// </summary>
        public BraintreeProcessor(bool testMode, string publicKey, string privateKey, int timeout)
        {
            // Advertises nine operations, one for each override in this class.
            SupportedMethods = SupportedMethodFlag.Initialize |
                               SupportedMethodFlag.Authorize |
                               SupportedMethodFlag.Purchase |
                               SupportedMethodFlag.CreatePayment |
                               SupportedMethodFlag.UpdatePayment |
                               SupportedMethodFlag.DeletePayment |
                               SupportedMethodFlag.Capture |
                               SupportedMethodFlag.Void |
                               SupportedMethodFlag.Refund;
            this.testMode = testMode;
            // A true flag selects the sandbox endpoint; any other value selects the live endpoint,
            // so no third option exists.
            if (this.testMode == true)
            {
                gatewayUrl = "https://api.sandbox.braintreegateway.com/graphql";
            }
            else
            {
                gatewayUrl = "https://api.braintreegateway.com/graphql";
            }
            this.publicKey = publicKey;
            this.privateKey = privateKey;
            // Timeout is passed as-is to every HttpWebPost call made by this instance.
            this.Timeout = timeout;
            // ServicePointManager.SecurityProtocol is process-wide, so this ORs in TLS 1.2 and
            // masks out SSL3 while keeping any other enabled protocols, and it affects every
            // connection the process makes, not just this processor's.
            System.Net.ServicePointManager.SecurityProtocol = (System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12) & ~SecurityProtocolType.Ssl3;
        }

        /// <summary>
        /// Asks the gateway for a client token; the request argument is never read, so the call is
        /// the same for every caller.
        /// </summary>
        public override InitializeResponse Initialize(InitializeRequest request)
        {
            var response = new InitializeResponse();
            try
            {
                // The mutation takes no variables, so only the query field is serialized.
                var requestData = new
                {
                	query =
                        "mutation {" +
                       "  createClientToken {" +
                       "    clientToken" +
                       "  }" +
                       "}"
                };

                // Same call shape as every other operation: keys, an empty third argument, the
                // endpoint, the JSON body, the timeout, a JSON content type and the version
                // header.
                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                // Template for DeserializeAnonymousType; only its shape matters, and properties
                // missing from the reply come back null, which is how an absent errors array
                // becomes a null errors.
                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { createClientToken = new { clientToken = "" } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // A reply without an errors array counts as success; if data or its nested token
                // were missing, the dereference throws and the catch reports Failed.
                if (deserializedResponse.errors == null)
                {
                    response.ResponseCode = ResponseCodeType.Approved;
                    response.Token = deserializedResponse.data.createClientToken.clientToken;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    // Only the first error's message is kept even when the gateway returns
                    // several.
                    response.Message = deserializedResponse.errors[0].message;
                }

                // The raw JSON becomes text content of the element, so XML special characters are
                // escaped; for example an ampersand in a message is stored as &amp;.
                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                // Network errors, timeouts, malformed JSON and null dereferences on unexpected
                // reply shapes all end here, so Failed means no usable reply, unlike Declined.
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Places a hold without settling; the returned transaction id is what Capture and Void
        /// later receive.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            var response = new AuthorizationResponse();
            try
            {
                // A stored PaymentNumber wins over PaymentNonce, and customer contact details are
                // sent only when paying by nonce, otherwise customer serializes as null. The
                // amount is rounded to two places with the default midpoint-to-even rule and
                // formatted with the invariant culture, so 10.125 is sent as "10.12" with a dot
                // even on a comma-decimal machine.
                var requestData = new
                {
                    query =
                        "mutation ($paymentMethodId: ID!, $transactionInput: TransactionInput!) {" +
                        "  authorizePaymentMethod(" +
                        "    input: {" +
                        "      paymentMethodId: $paymentMethodId," +
                        "      transaction: $transactionInput" +
                        "    }" +
                        "  ) {" +
                        "    transaction {" +
                        "      id" +
                        "      status" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        paymentMethodId = String.IsNullOrEmpty(request.PaymentNumber) ? request.PaymentNonce : request.PaymentNumber,
                        transactionInput = new
                        {
                            amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture),
                            orderId = request.OrderID,
                            purchaseOrderNumber = request.PurchaseOrderNumber,
                            device = new
                            {
                                ipAddress = request.CustomerIPAddress,
                                userAgent = request.ClientDevice
                            },
                            customer = String.IsNullOrEmpty(request.PaymentNumber) ? new
                            {
                                email = request.BillingEmail,
                                phoneNumber = request.BillingPhone
                            } : null
                        }
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { authorizePaymentMethod = new { transaction = new { id = "", status = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // Approval needs both no errors and the exact status AUTHORIZED; any other status,
                // even without errors, is treated as a decline.
                if (deserializedResponse.errors == null && deserializedResponse.data.authorizePaymentMethod.transaction.status == "AUTHORIZED")
                {
                    response.ResponseCode = ResponseCodeType.Approved;
                    // The same transaction id is stored as both AuthorizationCode and
                    // TransactionID, because Capture reads AuthorizationCode and Void reads
                    // TransactionID to address this transaction.
                    response.AuthorizationCode = deserializedResponse.data.authorizePaymentMethod.transaction.id;
                    response.TransactionID = deserializedResponse.data.authorizePaymentMethod.transaction.id;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    // With errors present the first error message is reported; otherwise the raw
                    // status string explains why it was not AUTHORIZED.
                    response.Message = deserializedResponse.errors != null ? deserializedResponse.errors[0].message : deserializedResponse.data.authorizePaymentMethod.transaction.status;
                }

                // Built after the outcome is decided, so a decline still carries the full raw
                // reply.
                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Authorizes and charges in one call; the request building mirrors Authorize exactly,
        /// including the PaymentNumber-over-nonce choice and the rounding.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            var response = new PurchaseResponse();
            try
            {
                // Same variables as Authorize, sent to chargePaymentMethod instead of
                // authorizePaymentMethod.
                var requestData = new
                {
                    query =
                        "mutation ($paymentMethodId: ID!, $transactionInput: TransactionInput!) {" +
                        "  chargePaymentMethod(" +
                        "    input: {" +
                        "      paymentMethodId: $paymentMethodId" +
                        "      transaction: $transactionInput" +
                        "    }" +
                        "  ) {" +
                        "    transaction {" +
                        "      id" +
                        "      status" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        paymentMethodId = String.IsNullOrEmpty(request.PaymentNumber) ? request.PaymentNonce : request.PaymentNumber,
                        transactionInput = new
                        {
                            amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture),
                            orderId = request.OrderID,
                            purchaseOrderNumber = request.PurchaseOrderNumber,
                            device = new
                            {
                                ipAddress = request.CustomerIPAddress,
                                userAgent = request.ClientDevice
                            },
                            customer = String.IsNullOrEmpty(request.PaymentNumber) ? new
                            {
                                email = request.BillingEmail,
                                phoneNumber = request.BillingPhone
                            } : null
                        }
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { chargePaymentMethod = new { transaction = new { id = "", status = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // Unlike Authorize, errors and status are checked in two steps, so each decline
                // path sets its own message.
                if (deserializedResponse.errors == null)
                {
                    // Any of these five statuses counts as approved, covering a transaction that
                    // is merely authorized as well as one already moving through settlement.
                    if (deserializedResponse.data.chargePaymentMethod.transaction.status == "AUTHORIZED" ||
                        deserializedResponse.data.chargePaymentMethod.transaction.status == "SETTLED" ||
                        deserializedResponse.data.chargePaymentMethod.transaction.status == "SETTLING" ||
                        deserializedResponse.data.chargePaymentMethod.transaction.status == "SUBMITTED_FOR_SETTLEMENT" ||
                        deserializedResponse.data.chargePaymentMethod.transaction.status == "SETTLEMENT_PENDING")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        response.TransactionID = deserializedResponse.data.chargePaymentMethod.transaction.id;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Declined;
                        // With no errors but an unlisted status, the status string itself becomes
                        // the message.
                        response.Message = deserializedResponse.data.chargePaymentMethod.transaction.status;
                    }
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponse.errors[0].message;
                }

                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Creates a new gateway customer from the billing fields and then vaults the nonce under
        /// that customer, so two round trips happen and the second needs the id from the first.
        /// </summary>
        public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
        {
            var response = new CreatePaymentResponse();
            try
            {
                // Billing fields are sent as-is; null fields serialize as JSON nulls.
                var requestCustomer = new
                {
                    query =
                        "mutation ($customerInput: CustomerInput!) {" +
                        "  createCustomer(input: {customer: $customerInput}) {" +
                        "    customer {" +
                        "      id" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        customerInput = new
                        {
                            email = request.BillingEmail,
                            firstName = request.BillingFirstName,
                            lastName = request.BillingLastName,
                            phoneNumber = request.BillingPhone
                        }
                    }
                };

                var gatewayResponseCustomer = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestCustomer), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponseCustomer = new { extensions = new { requestId = Guid.Empty }, data = new { createCustomer = new { customer = new { id = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponseCustomer = JsonConvert.DeserializeAnonymousType(gatewayResponseCustomer, jsonResponseCustomer);

                // DetailedResponse holds the customer reply first, so a failure at this step still
                // returns it; the vault step later overwrites it.
                var xmlCustomer = new XElement("BraintreeResponse", gatewayResponseCustomer);
                response.DetailedResponse = xmlCustomer.ToString();

                if (deserializedResponseCustomer.errors == null)
                {
                    // ProfileNumber is set before the vault call because that call reads it back
                    // as customerId.
                    response.ProfileNumber = deserializedResponseCustomer.data.createCustomer.customer.id;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponseCustomer.errors[0].message;
                    // Returning here skips the vault call, so a customer failure leaves
                    // ProfileNumber unset and no payment method stored.
                    return response;
                }

                // The options ask the gateway to fail on a payment method already vaulted and not
                // to verify the card; the fragments request bin and last4 for generic details and
                // username for PayPal details.
                var requestData = new
                {
                    query =
                        "mutation ($customerId: ID!, $paymentMethodNonce: String!) {" +
                        "  vaultPaymentMethod(" +
                        "    input: {" +
                        "      customerId:$customerId" +
                        "      paymentMethodNonce:$paymentMethodNonce" +
                        "      options: {failOnDuplicatePaymentMethod: true, verifyCard: false}" +
                        "    }" +
                        "  ) {" +
                        "    paymentMethod {" +
                        "      id" +
                        "      details {" +
                        "        ... on PayPalDetails {" +
                        "          ...PayPalDetailsFragment" +
                        "        }" +
                        "        ...PaymentMethodDetailsFragment" +
                        "      }" +
                        "    }" +
                        "  }" +
                        "}" +
                        "fragment PaymentMethodDetailsFragment on PaymentMethodDetails {" +
                        "  bin" +
                        "  last4" +
                        "}" +
                        "fragment PayPalDetailsFragment on PayPalDetails {" +
                        "  username" +
                        "}",
                    variables = new
                    {
                        customerId = response.ProfileNumber,
                        paymentMethodNonce = request.PaymentNonce
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                // details is flattened into one template with __typename, username and last4, so
                // whichever fields the reply carries fill in and the rest stay null.
                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { vaultPaymentMethod = new { paymentMethod = new { id = "", details = new { __typename = "", username = "", last4 = "" } } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // Replaces the customer reply stored earlier, so after this point only the vault
                // reply is kept.
                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();

                if (deserializedResponse.errors == null)
                {
                    response.ResponseCode = ResponseCodeType.Approved;
                    // PaymentNumber is the vaulted method id that Authorize and Purchase accept in
                    // place of a nonce.
                    response.PaymentNumber = deserializedResponse.data.vaultPaymentMethod.paymentMethod.id;
                    // PaymentHint is last4 when the type name is PaymentMethodDetails, the PayPal
                    // username when it is PayPalDetails, and stays unset for any other or missing
                    // type name.
                    if (deserializedResponse.data.vaultPaymentMethod.paymentMethod.details.__typename == "PaymentMethodDetails")
                    {
                        response.PaymentHint = deserializedResponse.data.vaultPaymentMethod.paymentMethod.details.last4;
                    } else if (deserializedResponse.data.vaultPaymentMethod.paymentMethod.details.__typename == "PayPalDetails")
                    {
                        response.PaymentHint = deserializedResponse.data.vaultPaymentMethod.paymentMethod.details.username;
                    }
                }
                else
                {
                    // A vault failure still leaves ProfileNumber set, so the customer created in
                    // the first step stays referenced in the response.
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponse.errors[0].message;
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Replaces a stored payment method by deleting the old one and vaulting the new nonce; the
        /// result always has a new PaymentNumber that the caller has to keep instead of the old
        /// one.
        /// </summary>
        public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
        {
            var response = new UpdatePaymentResponse();
            try
            {
                // The delete runs first and its response is discarded, so a failed delete does not
                // stop the create step and is not reflected in the result.
                var deletePaymentRequest = new DeletePaymentRequest();
                deletePaymentRequest.PaymentNumber = request.PaymentNumber;
                DeletePayment(deletePaymentRequest);

                // Only the nonce is copied, so CreatePayment makes a brand-new customer whose
                // billing fields are all null rather than reusing the old profile.
                var createPaymentRequest = new CreatePaymentRequest();
                createPaymentRequest.PaymentNonce = request.PaymentNonce;
                var createPaymentResponse = CreatePayment(createPaymentRequest);

                // Every reported field comes from the create step, including DetailedResponse, so
                // the delete reply is not visible to the caller.
                response.ResponseCode = createPaymentResponse.ResponseCode;
                response.Message = createPaymentResponse.Message;
                response.DetailedResponse = createPaymentResponse.DetailedResponse;
                response.PaymentNumber = createPaymentResponse.PaymentNumber;
                response.PaymentHint = createPaymentResponse.PaymentHint;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Removes a stored payment method by its PaymentNumber; UpdatePayment also calls this
        /// before vaulting a replacement.
        /// </summary>
        public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
        {
            var response = new DeletePaymentResponse();
            try
            {
                // The id sent to deletePaymentMethodFromSingleUseToken is the PaymentNumber that
                // CreatePayment returned.
                var requestData = new
                {
                    query =
                        "mutation ($id: ID!) {" +
                        "  deletePaymentMethodFromSingleUseToken(input: {paymentMethodId: $id}) {" +
                        "    clientMutationId" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        id = request.PaymentNumber
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { deletePaymentMethodFromSingleUseToken = new { clientMutationId = "" } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // Success depends only on the absence of errors; the returned clientMutationId is
                // never examined.
                if (deserializedResponse.errors == null)
                {
                    response.ResponseCode = ResponseCodeType.Approved;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponse.errors[0].message;
                }

                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Settles an earlier authorization for the given amount, which may differ from the
        /// authorized amount because it is sent separately.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            var response = new CaptureResponse();
            try
            {
                // The transaction id comes from AuthorizationCode, which Authorize fills with the
                // transaction id; the amount uses the same two-place invariant formatting as the
                // other operations.
                var requestData = new
                {
                    query =
                        "mutation ($id: ID!, $transactionInput: CaptureTransactionInput!) {" +
                        "  captureTransaction(input: {transactionId: $id, transaction: $transactionInput}) {" +
                        "    transaction {" +
                        "      id" +
                        "      status" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        id = request.AuthorizationCode,
                        transactionInput = new
                        {
                            amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture),
                            orderId = request.OrderID
                        }
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { captureTransaction = new { transaction = new { id = "", status = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                if (deserializedResponse.errors == null)
                {
                    // Uses the same five approving statuses as Purchase, so a capture that leaves
                    // the transaction AUTHORIZED is also reported as approved.
                    if (deserializedResponse.data.captureTransaction.transaction.status == "AUTHORIZED" ||
                        deserializedResponse.data.captureTransaction.transaction.status == "SETTLED" ||
                        deserializedResponse.data.captureTransaction.transaction.status == "SETTLING" ||
                        deserializedResponse.data.captureTransaction.transaction.status == "SUBMITTED_FOR_SETTLEMENT" ||
                        deserializedResponse.data.captureTransaction.transaction.status == "SETTLEMENT_PENDING")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        response.TransactionID = deserializedResponse.data.captureTransaction.transaction.id;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Declined;
                        // An unlisted status without errors is returned verbatim as the decline
                        // message.
                        response.Message = deserializedResponse.data.captureTransaction.transaction.status;
                    }
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponse.errors[0].message;
                }

                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Reverses a transaction identified by TransactionID, as set by Authorize, Purchase or
        /// Capture.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            var response = new VoidResponse();
            try
            {
                // reverseTransaction returns a reversal object whose own id and status are what
                // this method inspects, not the original transaction's.
                var requestData = new
                {
                    query =
                        "mutation ($id: ID!) {" +
                        "  reverseTransaction(input: {transactionId: $id}) {" +
                        "    reversal {" +
                        "      id" +
                        "      status" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        id = request.TransactionID
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { reverseTransaction = new { reversal = new { id = "", status = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                // Only the status VOIDED counts as success; any other reversal status is reported
                // as a decline even when the gateway sent no errors.
                if (deserializedResponse.errors == null && deserializedResponse.data.reverseTransaction.reversal.status == "VOIDED")
                {
                    response.ResponseCode = ResponseCodeType.Approved;
                    // TransactionID is set to the reversal's id, which may not match the id that
                    // was passed in.
                    response.TransactionID = deserializedResponse.data.reverseTransaction.reversal.id;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    // Reports the first error message when errors exist, otherwise the reversal
                    // status that was not VOIDED.
                    response.Message = deserializedResponse.errors != null ? deserializedResponse.errors[0].message : deserializedResponse.data.reverseTransaction.reversal.status;
                }

                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns money on a transaction identified by TransactionID for the given amount, sent
        /// separately so a partial amount is possible.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            var response = new RefundResponse();
            try
            {
                // Amount formatting and order id follow Capture; the result is read from the
                // refund object, not from the original transaction.
                var requestData = new
                {
                    query =
                        "mutation ($id: ID!, $transactionInput: RefundTransactionInput!) {" +
                        "  refundTransaction(input: {transactionId: $id, transaction: $transactionInput}) {" +
                        "    refund {" +
                        "      id" +
                        "      status" +
                        "    }" +
                        "  }" +
                        "}",
                    variables = new
                    {
                        id = request.TransactionID,
                        transactionInput = new
                        {
                            amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture),
                            orderId = request.OrderID
                        }
                    }
                };

                var gatewayResponse = NetUtil.HttpWebPost(publicKey, privateKey, "", gatewayUrl, JsonConvert.SerializeObject(requestData), this.Timeout, "application/json", new System.Collections.Specialized.NameValueCollection() { { "Braintree-Version", "2019-01-01" } });

                var jsonResponse = new { extensions = new { requestId = Guid.Empty }, data = new { refundTransaction = new { refund = new { id = "", status = "" } } }, errors = new[] { new { message = "" } } };
                var deserializedResponse = JsonConvert.DeserializeAnonymousType(gatewayResponse, jsonResponse);

                if (deserializedResponse.errors == null)
                {
                    // Only these three refund statuses count as approved; any other status without
                    // errors becomes a decline with that status as the message.
                    if (deserializedResponse.data.refundTransaction.refund.status == "SETTLING" ||
                        deserializedResponse.data.refundTransaction.refund.status == "PENDING" ||
                        deserializedResponse.data.refundTransaction.refund.status == "SETTLEMENT_PENDING")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        // TransactionID is the new refund's id, which differs from the id of the
                        // transaction that was refunded.
                        response.TransactionID = deserializedResponse.data.refundTransaction.refund.id;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Declined;
                        response.Message = deserializedResponse.data.refundTransaction.refund.status;
                    }
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                    response.Message = deserializedResponse.errors[0].message;
                }

                // As in the other operations, the raw reply is kept for Approved and Declined
                // outcomes but not for Failed ones.
                var xml = new XElement("BraintreeResponse", gatewayResponse);
                response.DetailedResponse = xml.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Failed;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
