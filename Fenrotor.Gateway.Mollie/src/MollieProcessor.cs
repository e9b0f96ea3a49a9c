using System;
using System.IO;
using System.Xml.Linq;
using System.Net;
using System.Text;
using System.Runtime.Serialization.Json;

using Fenrotor.Net;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Mollie
{
    /// <summary>
    /// A Mollie Payment Gateway Processor based on API v2.
    /// which requires TLS1.2 from Apr 1st 2017.
    /// </summary>
    public class MollieProcessor : Processor
    {

        /// <summary>
        /// Passed as the credential on every gateway call.
        /// </summary>
        private string apiKey = "";

        /// <summary>
        /// Initializes a new instance of the Mollie processor by setting
        /// the timeout value based on the default value.
        /// </summary>
        /// <param name="apiKey">The merchant's API key</param>
        public MollieProcessor(string apiKey)
            : this(apiKey, 30000)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Mollie processor by setting the general
        /// properties using a specific timeout value.
        /// </summary>
        /// <param name="apiKey">The merchant's API key</param>
        /// <param name="timeout">The timeout value (ms)</param>
        public MollieProcessor(string apiKey, int timeout)
        {
            // Only card brands are advertised for this processor.
            SupportedMethods = SupportedMethodFlag.Notification | SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase | SupportedMethodFlag.Purchase;
            this.apiKey = apiKey;
            this.Timeout = timeout;

            //mollie api 2.0 support TLS 1.2 from apr 1, 2017 on
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Validate the notification response from gateway processor.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public override NotificationResponse Notification(NotificationRequest request)
        {
            // Each branch below sets ResponseCode; Message and DetailedResponse stay unset on some
            // paths.
            NotificationResponse response = new NotificationResponse();

            try
            {
                //This is a GET request
                string id = request.SourceHttpContext.Request.Form["id"];
                //building REST request url, return detail response
                string url = @"https://api.mollie.com/v2/payments/" + id;
                string responseString = NetUtil.HttpWebGet(apiKey, "", "", url, this.Timeout);
                PaymentResponse paymentResponse = DataContractSerializerUtil.JsonDeserialize<PaymentResponse>(responseString);
                // Any status other than "paid", including still pending ones, is reported as
                // Failure.
                if (paymentResponse.Status == @"paid")    //Verify payment successful
                {
                    //Extract the custom metadata from request
                    PaymentMetaData meta = DataContractSerializerUtil.JsonDeserialize<PaymentMetaData>(paymentResponse.Metadata);

                    //Success
                    response.SessionID = meta.SessionID;
                    // Metadata comes back as the same JSON string written in Invoice, so SessionID
                    // and PaymentGUID are those of the original order.
                    response.ReferenceID = meta.PaymentGUID;  //Our internal guid
                    response.TransactionID = id;              //Gateway's transaction id
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }
                // Raw gateway JSON kept as text inside a response element for logging.
                response.DetailedResponse = new XElement(@"response", responseString).ToString();
            }
            catch (WebException ex)
            {
                // WebException means the HTTP call itself failed; the body usually holds a gateway
                // error object.
                response.ResponseCode = ResponseCodeType.Failure;

                try
                {
                    //Handling existing error info from gateway
                    string errResponse = null;
                    // ex.Response is null when no reply came, such as on timeout; the cast or
                    // stream read then throws and the inner catch keeps that exception's message
                    // instead.
                    using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        errResponse = streamReader.ReadToEnd();
                    }
                    ErrorResponse errInfo = DataContractSerializerUtil.JsonDeserialize<ErrorResponse>(errResponse);

                    response.DetailedResponse = new XElement(@"response", errResponse).ToString();
                    response.Message = errInfo.Error.Message;
                }
                catch (Exception ex1)
                {
                    response.Message = ex1.Message;
                }
            }
            catch (Exception ex)
            {
                // Other failures, such as bad JSON or a missing form id, report Error rather than
                // Failure.
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Invoice to mollie gateway to get a grant id which later be used as redirection link.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            InvoiceResponse response = new InvoiceResponse();

            try
            {
                //Prepare payment request
                PaymentRequest pr = new PaymentRequest();
                // A single recurring line makes the whole payment the first one of a mandate, so a
                // customer must exist before the payment is created.
                if (request.OrderDetails.Exists(delegate(OrderDetail od) { return (od.IsRecurring); }))
                {
                    //Create customer id when payment is recurring
                    string customerUrl = @"https://api.mollie.com/v2/customers";
                    CustomerRequest cr = new CustomerRequest();
                    cr.Email = request.BillingEmail;
                    cr.Name = request.BillingFirstName + @" " + request.BillingLastName;
                    // Culture codes like "nl-NL" become "nl_NL", the form sent as locale.
                    cr.Locale = request.UICultureCode.Replace(@"-", "_");
                    CustomerMetaData meta = new CustomerMetaData();
                    meta.CustomerID = request.CustomerID;
                    cr.Metadata = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(meta);
                    // The customer is created before the payment; if this call throws, no payment
                    // is created and the WebException handler reports the gateway's error.
                    CustomerResponse customer = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonDeserialize<CustomerResponse>(NetUtil.HttpWebPost(apiKey, "", "", customerUrl, 
                        Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(cr), this.Timeout));

                    pr.CustomerId = customer.Id;
                    // "first" marks this payment as the one that sets up the mandate used by later
                    // charges in Purchase.
                    pr.RecurringType = @"first";
                }
                else
                {
                    // Explicit nulls keep non-recurring payments without customer or recurring
                    // type.
                    pr.CustomerId = null;
                    pr.RecurringType = null;
                }
                // Rounded to two decimals, e.g. 19.995 becomes 20.00 with the default banker's
                // rounding only at exact midpoints; 19.994 becomes 19.99.
                pr.Amount = Math.Round(request.Amount,2);   //decimal with 2 digit and currency, both are required
                pr.Description = request.OrderID;
                pr.Locale = request.UICultureCode.Replace(@"-", @"_");
                PaymentMetaData pmeta = new PaymentMetaData();
                // Session id is stored so the callback can restore the buyer's session, which runs
                // outside the buyer's request.
                pmeta.SessionID = request.SourceHttpContext.Session.SessionID;
                pmeta.PaymentGUID = request.PaymentGuID.ToString();
                pr.Metadata = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(pmeta);
                pr.RedirectUrl = request.SuccessReturnUrl;
                pr.WebhookUrl = request.NotificationUrl;

                //Send payment request and get gateway's grant id
                string url = @"https://api.mollie.com/v2/payments";
                string responseString = NetUtil.HttpWebPost(apiKey, "", "", url,
                    Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(pr), this.Timeout);
                PaymentResponse paymentResponse = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonDeserialize<PaymentResponse>(responseString);

                // Success here only means the payment was created; the paid state is confirmed
                // later by Notification or PostPurchase.
                response.ResponseCode = ResponseCodeType.Success;
                response.TransactionID = paymentResponse.Id;
                response.PaymentRedirectUrl = paymentResponse.Links.PaymentUrl;
                response.DetailedResponse = new XElement(@"response", responseString).ToString();
            }
            catch (WebException ex)
            {
                response.ResponseCode = ResponseCodeType.Failure;

                try
                {
                    //Handling existing error info from gateway
                    string errResponse = null;
                    using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        errResponse = streamReader.ReadToEnd();
                    }
                    ErrorResponse errInfo = DataContractSerializerUtil.JsonDeserialize<ErrorResponse>(errResponse);

                    response.DetailedResponse = new XElement(@"response", errResponse).ToString();
                    response.Message = errInfo.Error.Message;
                }
                catch (Exception ex1)
                {
                    response.Message = ex1.Message;
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Error;

                //Handling exception
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// This method (Post-purchase) is used for once pay with recurring mode only.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            try
            {
                //This is a GET request
                string id = request.SourceHttpContext.Request.Form["id"];
                //building REST request url, return detail response
                string url = @"https://api.mollie.com/v2/payments/" + id;
                string responseString = NetUtil.HttpWebGet(apiKey, "", "", url, this.Timeout);
                PaymentResponse paymentResponse = DataContractSerializerUtil.JsonDeserialize<PaymentResponse>(responseString);
                // Only a paid first payment yields the customer and mandate ids that Purchase
                // later needs.
                if (paymentResponse.Status == @"paid")    //Verify payment successful
                {
                    //Extract the custom metadata from request
                    PaymentMetaData meta = DataContractSerializerUtil.JsonDeserialize<PaymentMetaData>(paymentResponse.Metadata);

                    //Success
                    response.ProfileNumber = paymentResponse.CustomerId;
                    // The mandate id is stored as PaymentNumber; Purchase treats a non-empty
                    // PaymentNumber as a recurring order.
                    response.PaymentNumber = paymentResponse.MandateId;
                    response.ReferenceID = meta.PaymentGUID;  //Our internal guid
                    response.TransactionID = id;              //Gateway's transaction id
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }
                response.DetailedResponse = new XElement(@"response", responseString).ToString();
            }
            catch (WebException ex)
            {
                response.ResponseCode = ResponseCodeType.Failure;

                try
                {
                    //Handling existing error info from gateway
                    string errResponse = null;
                    using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        errResponse = streamReader.ReadToEnd();
                    }
                    ErrorResponse errInfo = DataContractSerializerUtil.JsonDeserialize<ErrorResponse>(errResponse);

                    response.DetailedResponse = new XElement(@"response", errResponse).ToString();
                    response.Message = errInfo.Error.Message;
                }
                catch (Exception ex1)
                {
                    response.Message = ex1.Message;
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Purchase with recurring payment mode.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            try
            {
                // Without a stored mandate there is nothing to charge against, so the call fails
                // without contacting the gateway.
                if (!string.IsNullOrEmpty(request.PaymentNumber))   //Recurring order, using the mandateId to create the subscription
                {
                    string url = @"https://api.mollie.com/v2/payments";
                    PaymentRequest pr = new PaymentRequest();
                    pr.CustomerId = request.ProfileNumber;
                    pr.MandateId = request.PaymentNumber;
                    // "recurring" charges the stored mandate with no buyer redirect, so no
                    // RedirectUrl or session is set.
                    pr.RecurringType = @"recurring";
                    pr.Amount = Math.Round(request.Amount, 2);   //decimal with 2 digit and currency, both are required
                    pr.Description = request.OrderID;
                    pr.Locale = request.UICultureCode.Replace(@"-", @"_");
                    PaymentMetaData pmeta = new PaymentMetaData();
                    pmeta.PaymentGUID = request.PaymentGuID.ToString();
                    pr.Metadata = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(pmeta);

                    //Send payment request and get gateway's grant id
                    string responseString = NetUtil.HttpWebPost(apiKey, "", "", url,
                        Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonSerialize(pr), this.Timeout);
                    PaymentResponse paymentResponse = Fenrotor.Runtime.Serialization.DataContractSerializerUtil.JsonDeserialize<PaymentResponse>(responseString);

                    // A recurring charge is not paid at once; "open" means it was accepted, any
                    // other status counts as Failure.
                    if (paymentResponse.Status == "open")    //2nd recurring payment is open already
                    {
                        response.ResponseCode = ResponseCodeType.Success;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Failure;
                    }
                    response.TransactionID = paymentResponse.Id;
                    response.DetailedResponse = new XElement(@"response", responseString).ToString();
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, a WebException here is not parsed and reports
                // Exception with only the exception message.
                response.ResponseCode = ResponseCodeType.Exception;
                response.Message = ex.Message;
            }

            return response;
        }

    }
}
