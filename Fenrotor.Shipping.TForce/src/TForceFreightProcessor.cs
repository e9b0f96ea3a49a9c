/*
 * Requests freight shipping quotes from a carrier's rating API and turns them into a
 * ShippingResponse. GetShippingOptions first gets one bearer token, then sends one quote request
 * for each entry in SupportedShippingMethods, using the same addresses and packages each time.
 * Each successful quote becomes a ShippingOption. Every raw reply or error body is collected into
 * an XML log that is stored in DetailedResponse. A failure on one shipping method is recorded and
 * the loop goes on to the next one, while a failure of the token request ends the whole call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Fenrotor.Net;
using Fenrotor.Shipping;
using System.Text.RegularExpressions;
using Fenrotor.Math.Units;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Net;

namespace Fenrotor.Shipping.TForce
{
	public class TForceFreightProcessor : Processor
	{
		/// <summary>
		/// Credentials from the constructor are sent in the token request, and gatewayUrl is the
		/// endpoint for each quote request.
		/// </summary>
		string secret = "";
		string clientID = "";
		string gatewayUrl = "";

		/// <summary>
		/// The shorter constructors chain down to the full one, filling in empty credentials and a
		/// timeout of 30000, which is passed unchanged to NetUtil.HttpWebPost.
		/// </summary>
		public TForceFreightProcessor() : this("", "") {}
		public TForceFreightProcessor(string clientID, string secret) : this(clientID, secret, 30000) {}

		public TForceFreightProcessor(string clientID, string secret, int timeout)
		{
			// Only quoting is advertised; no other operation is flagged as supported.
			SupportedMethods = SupportedMethodFlag.GetShippingOptions;

			// Each of these four methods produces its own quote request, so one call to
			// GetShippingOptions makes four quote posts after the token request.
			SupportedShippingMethods = new List<ShippingMethod>()
			{
				new ShippingMethod("LTL_GUARANTEED","Guaranteed by 5 PM", "LTL GUARANTEED"),
				new ShippingMethod("LFEXPEDITEDGUARANTEED","12 PM", "LTL EXPEDITED GUARANTEED"),
				new ShippingMethod("LTL_STANDARD","END OF DAY", "LTL STANDARD"),
				new ShippingMethod("LTL_OTHER","OTHER", "LTL OTHER")
			};

			gatewayUrl = "https://api.tforcefreight.com/rating/v2/quote";

			this.secret = secret;
			this.clientID = clientID;
			Timeout = timeout;
			// This sets a static, process-wide property, so creating a processor switches every
			// ServicePointManager-based connection in the process to TLS 1.2.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
		{
			ShippingResponse sr = new ShippingResponse();
			try
			{
#region token request

                // A client-credentials token is fetched on every call and not cached; both values
                // are URL-encoded so reserved characters survive the form body.
                string tokenResponse = NetUtil.HttpWebPost(this.clientID, this.secret, "", "https://api.tforcefreight.com/session/token", "grant_type=client_credentials&client_id=" + WebUtility.UrlEncode(this.clientID) + "&client_secret=" + WebUtility.UrlEncode(this.secret) + "&scope=API_SCOPE_PLACEHOLDER", Timeout);
                var tokenResponseAnonymousObj = new
                {
                    access_token = "",
                    token_type = "",
                    expires_in = ""
                };
                // Only access_token is used later; if the reply is not valid JSON, the exception
                // is caught by the outer general handler.
                var tokenResponseObj = JsonConvert.DeserializeAnonymousType(tokenResponse, tokenResponseAnonymousObj);
                #endregion

                // Root element that collects one detail child per quote reply or error body, in
                // loop order.
                XElement detailedResponse = new XElement("Responses");
				// Each method is tried separately, so one method failing with a WebException does
				// not stop the others.
				foreach(ShippingMethod shippingMethod in SupportedShippingMethods)
				{
					try
					{
#region fiducial packages
						// Subdivision codes have their first three characters cut off, so "US-CA"
						// becomes "CA"; a non-empty code shorter than three characters throws, and
						// that exception is not a WebException, so it ends the loop through the
						// general handler. Origin, destination and bill-to addresses are filled
						// from the request's origin, destination and store fields.
						var apiRequests = new
						{
							customerContext = new
							{
								shipmentTracingRef = shippingMethod.ServiceName,
								autonomousTransactionNumber = "1",
								confirmationNumber = "",
								isDebugMode = false,
								isFiducialMode = true,
								isLoggingRequired = true
							},
							origin = new
							{
								address = new
								{
									city = shippingRequest.OriginCity,
									stateProvinceCode = string.IsNullOrEmpty(shippingRequest.OriginSubdivisionCode) ? null : shippingRequest.OriginSubdivisionCode.Substring(3),
									zip = shippingRequest.OriginPostalCode,
									country = shippingRequest.OriginCountryCode
								}
							},
							destination = new
							{
								address = new
								{
									city = shippingRequest.DestinationCity,
									stateProvinceCode = string.IsNullOrEmpty(shippingRequest.DestinationSubdivisionCode) ? null : shippingRequest.DestinationSubdivisionCode.Substring(3),
									zip = shippingRequest.DestinationPostalCode,
									country = shippingRequest.DestinationCountryCode
								}
							},
							billToPartyCode = new
							{
								address = new
								{
									city = shippingRequest.StoreCity,
									stateProvinceCode = string.IsNullOrEmpty(shippingRequest.StoreSubdivisionCode) ? null : shippingRequest.StoreSubdivisionCode.Substring(3),
									zip = shippingRequest.StorePostalCode,
									country = shippingRequest.StoreCountryCode
								},
								type = "BillThirdParty"
							},
							serviceOptions = new
							{
								pickup = new string[] { "", "" },
								delivery = new string[] { "", "" }
							},
							shipmentCharges = shippingRequest.Packages.Select((c) =>
								{
									// Each package is sent as one charge line with quantity 1.
									// Grams are converted to pounds and centimetres to inches,
									// each rounded to two decimals; for example 1000 g becomes 2.2
									// lb and 30 cm becomes 11.81 in.
									return new
									{
										code = c.ShippingCode,
										quantity = 1,
										weight = new
										{
											value = System.Math.Round(Unit.Gram.Convert(c.Weight, Unit.Pound), 2),
											unit = "lb"
										},
										packagingType = GetPackagingTypeCode(c.PackageType),
										isStackable = false,
										dimensions = new
										{
											depth = System.Math.Round(Unit.Centimeter.Convert(c.Depth, Unit.Inch), 2),
											width = System.Math.Round(Unit.Centimeter.Convert(c.Width, Unit.Inch), 2),
											height = System.Math.Round(Unit.Centimeter.Convert(c.Height, Unit.Inch), 2),
											unit = "in"
										}
									};
								})
						};
						// The token from the session request goes in the Authorization header as
						// "Bearer " plus access_token.
						string apiResponse = NetUtil.HttpWebPost("", "", "", this.gatewayUrl, JsonConvert.SerializeObject(apiRequests), Timeout,
                            "json", new NameValueCollection() { { "Authorization", "Bearer " + tokenResponseObj.access_token } });

                            // The raw reply is logged before parsing, so it is kept even if the
                            // code below throws.
                            detailedResponse.Add(new XElement("detail", apiResponse));

						var apiResponseObj = new
						{
							summary = new
							{
								responseStatus = new
								{
									code = "",
									message = ""
								},
								transaction = new
								{
									id = ""
								},
								quoteNumber = "",
								quoteDate = "",
								pickupDate = "",
								deliveryDate = "",
								currency = "",
								isGuaranteed = false
							},
							detail = new[]
							{
								new
								{
									service = new
									{
										code = "",
										message = ""
									},
									alerts = new[]
									{
										new
										{
											code = "",
											message = ""
										}
									},
									responseStatus = new
									{
										code = "",
										description = ""
									},
									rates = new[]
									{
										new
										{
											code = "",
											description = "",
											value = "",
											unit = ""
										}
									},
									charges = new[]
									{
										new
										{
											code = "",
											amount = new
											{
												value = "",
												currency = "",
												description = ""
											}
										}
									},
									total = new
									{
										weight = new
										{
											value = "",
											unit = ""
										}
									},
									shipmentCharges = new
									{
										total = new
										{
											value = "",
											currency = ""
										}
									},
									otherCharges = new
									{
										baseCharge = new
										{
											value = "",
											currency = ""
										},
										fuelSurcharge = new
										{
											value = "",
											currency = ""
										}
									},
									additionalCharges = new[]
									{
										new
										{
											code = "",
											description = ""
										}
									},
									pricing = new
									{
										code = "",
										type = ""
									}
								}
							}
						};
						// The anonymous object only gives the shape; fields that are missing from
						// the reply come back null or default, not as the empty strings shown.
						var apiResponseResult = JsonConvert.DeserializeAnonymousType(apiResponse, apiResponseObj);

						// A quote counts only when the summary status code is the string "1" and
						// at least one detail exists; only detail[0] is read.
						if(apiResponseResult.summary.responseStatus.code == "1" && apiResponseResult.detail.Length > 0){

							var so = new ShippingOption();
							so.ShippingMethod = shippingMethod;
							so.DeliveryDate = null;
							// Invariant culture makes "1234.56" parse as 1234.56 whatever the
							// server's locale is.
							so.TotalAmount = Decimal.Parse(apiResponseResult.detail[0].shipmentCharges.total.value, CultureInfo.InvariantCulture);
							// Searches specific cultures named like "en-US" and takes the first
							// one whose region currency matches the reply's currency, compared
							// without regard to case. If none matches, CurrencyCultureCode is left
							// unset.
							foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures).Where((c) =>
							{
								return Regex.Match(c.Name, @"^[\w]{2}-[\w]{2}$").Success;
							}))
							{
								if (new RegionInfo(c.Name).ISOCurrencySymbol.ToUpper() == apiResponseResult.detail[0].shipmentCharges.total.currency.ToUpper())
								{
									so.CurrencyCultureCode = c.Name;
									break;
								}
							}
							sr.ShippingOptions.Add(so);
						}
						// Alert messages from detail[0] are added to sr.Message, each followed by
						// "|", across all methods.
						if(apiResponseResult.detail != null && apiResponseResult.detail.Length > 0)
						{
							foreach(var m in apiResponseResult.detail[0].alerts)
							{
								sr.Message += m.message + "|";
							}
						}

#endregion
					}
					catch(WebException wex) {
                        #region handle exception
                        // A WebException with no response means no HTTP reply arrived, as with a
                        // timeout or a socket failure.
                        if (wex.Response == null)
                        { //timeout or socket error
                            sr.ResponseCode = ResponseCodeType.ConnectionError;
                        }
                        else
                        {
                            string message = "";
                            using (StreamReader reader = new StreamReader(wex.Response.GetResponseStream()))
                            {
                                message = reader.ReadToEnd();
                            }

                            // The error body is parsed for a top-level message and a list of code
                            // and message pairs, which are joined as "code: message" with "|".
                            // This assignment replaces any alert text gathered for earlier
                            // methods.
                            sr.ResponseCode = ResponseCodeType.ValidateError;
                            var anonymouspResponse = new
                            {
                                message = "",
                                developerMessage = "",
                                response = new
                                {
                                    errors = new[]
                                {
                                    new
                                    {
                                        code="",
                                        message=""
                                    }
                                }
                                }
                            };

                            var obj = JsonConvert.DeserializeAnonymousType(message, anonymouspResponse);
                            sr.Message = obj.message;
                            if (obj.response != null)
                            {
                                sr.Message += string.Join("|", obj.response.errors.ToList().Select((e) => { return e.code + ": " + e.message; }).ToArray());
                            }
                            // The error body is logged in the same Responses root as successful
                            // replies.
                            detailedResponse.Add(new XElement("detail", message));
                        }
                        #endregion
                    }
                }
				// The final code depends only on whether any option was collected, so codes set
				// inside the loop are replaced here; one successful method gives RequestOk even if
				// others failed.
				if(sr.ShippingOptions.Count > 0)
				{
					sr.ResponseCode = ResponseCodeType.RequestOk;
				}
				else
				{
					sr.ResponseCode = ResponseCodeType.ValidateError;
				}
				// The log is only stored when the loop completes; the outer handlers set their own
				// detail or none.
				sr.DetailedResponse = detailedResponse.ToString();
			}
			catch(WebException wex){
                #region handle exception
                    // Reached when the token request fails, or when code outside the inner try
                    // throws a WebException.
                    if (wex.Response == null)
                    { //timeout or socket error
                        sr.ResponseCode = ResponseCodeType.ConnectionError;
                    }
                    else
                    {
                        string message = "";
                        using (StreamReader reader = new StreamReader(wex.Response.GetResponseStream()))
                        {
                            message = reader.ReadToEnd();
                        }

                        sr.ResponseCode = ResponseCodeType.ValidateError;
                        var anonymouspResponse = new
                        {
                            message = "",
                            developerMessage = "",
                            response = new
                            {
                                errors = new[]
                            {
                                new
                                {
                                    code="",
                                    message=""
                                }
                            }
                            }
                        };

                        var obj = JsonConvert.DeserializeAnonymousType(message, anonymouspResponse);
                        sr.Message = obj.message;
                        if (obj.response != null)
                        {
                            sr.Message += string.Join("|", obj.response.errors.ToList().Select((e) => { return e.code + ": " + e.message; }).ToArray());
                        }

                        // Here DetailedResponse holds just this error body, not the Responses
                        // root.
                        XElement detailedResponse = new XElement("detail", message);

                        sr.DetailedResponse = detailedResponse.ToString();
                    }
                #endregion
                }
            catch(Exception ex){
                #region handle exception
                // Any other exception, such as a parse or substring error, gives GeneralError with
                // only the exception text; options already collected stay in sr.
                sr.ResponseCode = ResponseCodeType.GeneralError;
                sr.Message = ex.Message;
                #endregion
            }
            return sr;
		}

		/// <summary>
		/// Maps the package type to the code sent as packagingType.
		/// </summary>
		string GetPackagingTypeCode(PackageType c) 
		{
			switch (c)
			{ 
				case PackageType.Box:
					return "Box";
				case PackageType.Pall:
					return "Pall";
				case PackageType.Barrel:
					return "Bar";
				case PackageType.Crate:
					return "Crt";
				// Every package type without its own case, including new enum values, is sent as
				// "Pil".
				default:
					return "Pil";
			}
		}
	}
}
