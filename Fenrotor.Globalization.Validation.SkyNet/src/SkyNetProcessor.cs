/*
 * Validates an address by sending its city and postal code as JSON to a gateway and turning the
 * reply into a response code. The constructor builds the gateway base URL from a string-table
 * entry, and Validate adds a path to it and posts. Addresses outside one configured country code,
 * and any exception, give Unknown.
 */
using System;
using System.Linq;
using System.Net;

using Newtonsoft.Json;
using Fenrotor.Net;

using System.Runtime.CompilerServices;

namespace Fenrotor.Globalization.Validation.SkyNet
{
    public class SkyNetProcessor :
        Processor
    {
        #region Members

        private string gatewayUrl;

        #endregion

        #region Constructor

        public SkyNetProcessor()
            : this(30000)
        {
        }

        /// <summary>
        /// The parameterless constructor passes 30000; the value is stored in base.Timeout and
        /// later handed to the post.
        /// </summary>
        public SkyNetProcessor(int timeout)
        {
            this.gatewayUrl = "";
            base.Timeout = timeout;
            this.gatewayUrl = Messages.StringTable.Get(76);
            // This setting applies to the whole process, so every later connection is limited to
            // TLS 1.0, 1.1 or 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        #endregion

        #region Methods

        public override ValidationResponse Validate(ValidationRequest request)
        {
            ValidationResponse response = new ValidationResponse();
            try
            {
                // This check runs before any network call, so other countries return at once.
                if (request.Address.CountryCode != Messages.StringTable.Get(146))
                {
                    response.Message = Messages.StringTable.Get(154);
                    response.ResponseCode = ResponseCodeType.Unknown;
                    return response;
                }

                AddressQuery<string, string> parameters = new AddressQuery<string, string>(request.Address.City, request.Address.PostalCode);             

                string responseText = NetUtil.HttpWebPost(
                    "", "", "",
                    gatewayUrl + Messages.StringTable.Get(246),
                    JsonConvert.SerializeObject(parameters),
                    base.Timeout,
                    Messages.StringTable.Get(322) );
                // The reply is only searched for a marker substring and is not parsed, so any
                // other reply gives Unknown.
                if (responseText.Contains(Messages.StringTable.Get(360)))
                {
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Unknown;
                }

                response.DetailedResponse = "";
            }
            catch (Exception exception)
            {
                // Failures in serializing, posting or reading the request end up here, and the
                // exception text becomes the message.
                response.ResponseCode = ResponseCodeType.Unknown;
                response.Message = exception.Message;
            }

            return response;
        }

        #endregion  
    }
}
