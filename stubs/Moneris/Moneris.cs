// Stand-in for the Moneris eSELECTplus .NET API (namespace Moneris), which is not served here.
// Only the members MonerisProcessor calls: transactions are written as the gateway's request
// XML and posted to https://<host>/gateway2/servlet/MpgRequest through Fenrotor.Net.NetUtil, the
// same HTTP path as the other gateways; the reply's <receipt> is read into a Receipt.
using System.Collections.Generic;
using System.Xml.Linq;
using Fenrotor.Net;

namespace Moneris
{
    public abstract class Transaction
    {
        private readonly string name;
        private readonly List<XElement> fields = new List<XElement>();
        private string email;
        private XElement billing;
        private XElement shipping;
        private AvsInfo avsInfo;
        private CvdInfo cvdInfo;

        protected Transaction(string name, params string[] nameValuePairs)
        {
            this.name = name;
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                fields.Add(new XElement(nameValuePairs[i], nameValuePairs[i + 1]));
            }
        }

        public void SetEmail(string email)
        {
            this.email = email;
        }

        public void SetBilling(string firstName, string lastName, string companyName, string address, string city, string province, string postalCode, string country, string phoneNumber, string fax, string tax1, string tax2, string tax3, string shippingCost)
        {
            billing = Address("billing", firstName, lastName, companyName, address, city, province, postalCode, country, phoneNumber, fax, tax1, tax2, tax3, shippingCost);
        }

        public void SetShipping(string firstName, string lastName, string companyName, string address, string city, string province, string postalCode, string country, string phoneNumber, string fax, string tax1, string tax2, string tax3, string shippingCost)
        {
            shipping = Address("shipping", firstName, lastName, companyName, address, city, province, postalCode, country, phoneNumber, fax, tax1, tax2, tax3, shippingCost);
        }

        public void SetAvsInfo(AvsInfo avsInfo)
        {
            this.avsInfo = avsInfo;
        }

        public void SetCvdInfo(CvdInfo cvdInfo)
        {
            this.cvdInfo = cvdInfo;
        }

        private static XElement Address(string name, params string[] values)
        {
            string[] names = { "first_name", "last_name", "company_name", "address", "city", "province", "postal_code", "country", "phone_number", "fax", "tax1", "tax2", "tax3", "shipping_cost" };
            XElement address = new XElement(name);
            for (int i = 0; i < names.Length; i++)
            {
                address.Add(new XElement(names[i], values[i] ?? ""));
            }
            return address;
        }

        internal XElement ToXml()
        {
            XElement txn = new XElement(name, fields);
            if (email != null || billing != null || shipping != null)
            {
                txn.Add(new XElement("cust_info", email == null ? null : new XElement("email", email), billing, shipping));
            }
            if (avsInfo != null)
            {
                txn.Add(avsInfo.ToXml());
            }
            if (cvdInfo != null)
            {
                txn.Add(cvdInfo.ToXml());
            }
            return txn;
        }
    }

    public class PreAuth : Transaction
    {
        public PreAuth(string orderId, string custId, string amount, string pan, string expDate, string crypt)
            : base("preauth", "order_id", orderId, "cust_id", custId, "amount", amount, "pan", pan, "expdate", expDate, "crypt_type", crypt)
        {
        }
    }

    public class Purchase : Transaction
    {
        public Purchase(string orderId, string custId, string amount, string pan, string expDate, string crypt)
            : base("purchase", "order_id", orderId, "cust_id", custId, "amount", amount, "pan", pan, "expdate", expDate, "crypt_type", crypt)
        {
        }
    }

    public class Completion : Transaction
    {
        public Completion(string orderId, string compAmount, string txnNumber, string crypt)
            : base("completion", "order_id", orderId, "comp_amount", compAmount, "txn_number", txnNumber, "crypt_type", crypt)
        {
        }
    }

    public class PurchaseCorrection : Transaction
    {
        public PurchaseCorrection(string orderId, string txnNumber, string crypt)
            : base("purchasecorrection", "order_id", orderId, "txn_number", txnNumber, "crypt_type", crypt)
        {
        }
    }

    public class Refund : Transaction
    {
        public Refund(string orderId, string amount, string txnNumber, string crypt)
            : base("refund", "order_id", orderId, "amount", amount, "txn_number", txnNumber, "crypt_type", crypt)
        {
        }
    }

    public class AvsInfo
    {
        private string streetNumber;
        private string streetName;
        private string zipCode;

        public void SetAvsStreetNumber(string value) { streetNumber = value; }
        public void SetAvsStreetName(string value) { streetName = value; }
        public void SetAvsZipCode(string value) { zipCode = value; }

        internal XElement ToXml()
        {
            return new XElement("avs_info",
                new XElement("avs_street_number", streetNumber ?? ""),
                new XElement("avs_street_name", streetName ?? ""),
                new XElement("avs_zipcode", zipCode ?? ""));
        }
    }

    public class CvdInfo
    {
        private string indicator;
        private string value;

        public void SetCvdIndicator(string value) { indicator = value; }
        public void SetCvdValue(string value) { this.value = value; }

        internal XElement ToXml()
        {
            return new XElement("cvd_info",
                new XElement("cvd_indicator", indicator ?? ""),
                value == null ? null : new XElement("cvd_value", value));
        }
    }

    public class HttpsPostRequest
    {
        private readonly string url;
        private readonly string body;

        public HttpsPostRequest(string host, string storeId, string apiToken, Transaction transaction)
        {
            url = "https://" + host + "/gateway2/servlet/MpgRequest";
            body = "<?xml version=\"1.0\"?>" + new XElement("request",
                new XElement("store_id", storeId),
                new XElement("api_token", apiToken),
                transaction.ToXml()).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Posts the request and reads the reply's receipt. Network and XML errors reach the caller.
        /// </summary>
        public Receipt GetReceipt()
        {
            string reply = NetUtil.HttpWebPost(null, null, null, url, body, 30000, "text/xml");
            return new Receipt(XDocument.Parse(reply).Root.Element("receipt"));
        }
    }

    public class Receipt
    {
        private readonly XElement receipt;

        internal Receipt(XElement receipt)
        {
            this.receipt = receipt;
        }

        private string Get(string name)
        {
            XElement e = receipt == null ? null : receipt.Element(name);
            // The stub turns a field the gateway sends as the text "null" into a real null,
            // whereas the Moneris library's getters return the text "null" itself. Code that tests
            // for that text will not see it here.
            return e == null || e.Value == "null" ? null : e.Value;
        }

        public string GetAuthCode() { return Get("AuthCode"); }
        public string GetAvsResultCode() { return Get("AvsResultCode"); }
        public string GetBankTotals() { return Get("BankTotals"); }
        public string GetCardType() { return Get("CardType"); }
        public string GetComplete() { return Get("Complete"); }
        public string GetCvdResultCode() { return Get("CvdResultCode"); }
        public string GetISO() { return Get("ISO"); }
        public string GetMessage() { return Get("Message"); }
        public string GetReceiptId() { return Get("ReceiptId"); }
        public string GetRecurSuccess() { return Get("RecurSuccess"); }
        public string GetReferenceNum() { return Get("ReferenceNum"); }
        public string GetResponseCode() { return Get("ResponseCode"); }
        public string GetTicket() { return Get("Ticket"); }
        public string GetTimedOut() { return Get("TimedOut"); }
        public string GetTransAmount() { return Get("TransAmount"); }
        public string GetTransDate() { return Get("TransDate"); }
        public string GetTransTime() { return Get("TransTime"); }
        public string GetTransType() { return Get("TransType"); }
        public string GetTxnNumber() { return Get("TransID"); }
    }
}
