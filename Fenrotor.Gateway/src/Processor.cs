/*
 * Defines the shared types of the payment gateway layer: enums for supported operations, card
 * brands, response, AVS and CVV results, account types and payment channels, and the abstract
 * Processor base. Processor has one virtual method per operation, and each throws
 * NotImplementedException until a subclass overrides it. The base also carries a SupportedMethods
 * flag set, which starts with no bits, and a Timeout in milliseconds, which starts at 30000. Its
 * static helpers work on raw strings: one maps a card number's leading digits to a CreditCardType
 * by testing prefixes in a fixed order where the first hit wins, and two run checksums, Luhn for
 * card numbers and 3-7-1 weighting for nine-digit routing numbers.
 */
using System;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;

namespace Fenrotor.Gateway
{
	/// <summary>
	///     Bitwise flag for supported processor methods.
	/// </summary>
	[Flags]
	public enum SupportedMethodFlag
	{
		/// <summary>
		/// Values are powers of two, so several are combined with | and tested with HasFlag or
		/// (value &amp; flag) != 0; e.g. Authorize | Capture | Refund is 1 + 2 + 16384 = 16387.
		/// </summary>
		Authorize = 1,
		Capture = 2,
		CapturePartial = 4,
		CreatePayment = 8,
		CreateProfile = 16,
		DeleteProfile = 32,
		DeletePayment = 64,
		GetProfile = 128,
		GetPayment = 256,
		GetPayments = 512,
		Invoice = 1024,
		Notification = 2048,
		Purchase = 4096,
		PostAuthorize = 524288,
		PostPurchase = 8192,
		Refund = 16384,
		RefundPartial = 32768,
		UpdateProfile = 65536,
		UpdatePayment = 65536,
		Void = 262144,
		Authenticate = 524288,
		PostAuthenticate = 1048576,
		RefreshAccessToken = 2097152,
		Initialize = 4194304,
	}

	/// <summary>
	///     Available credit card types.
	/// </summary>
	public enum CreditCardType
	{
		/// <summary>
		/// Numbering starts at 1, so default(CreditCardType), which is 0, is not a named member;
		/// Unknown (14) is what GetCreditCardTypeByCardNumber returns when no prefix matches.
		/// </summary>
		AmericanExpress = 1,
		MasterCard = 2,
		Visa = 3,
		DinersClub = 4,
		Discover = 5,
		Solo = 6,
		Switch = 7,
		JCB = 8,
		Bankcard = 9,
		ChinaUnionPay = 10,
		InstaPayment = 11,
		Laser = 12,
		Maestro = 13,
		Unknown = 14,
		VisaDebit = 15,
		MasterCardDebit = 16,
		VisaElectron = 17,
		MasterCardMaestro = 18,
		MapleMoney = 19,
		NationalBankMasterCard = 20,
		NationalBankVisa = 21,
		ScotiabankMasterCard = 22,
		ScotiabankVisa = 23,
		DesjardinsVisa = 24,
	}

	/// <summary>
	///     Available response codes.
	/// </summary>
	public enum ResponseCodeType
	{
		/// <summary>
		///     The payment was approved.
		/// </summary>
		Approved = 1,
		/// <summary>
		///     The payment was declined.
		/// </summary>
		Declined = 100,
		/// <summary>
		///     An unknown error occured in the gateway.
		/// </summary>
		GatewayError = 200,
		/// <summary>
		///     An unknown error occured while sending or receiving data from gateway.
		/// </summary>
		NetworkError = 300,
		// Names the connectors use for the same four outcomes.
		Success = Approved,
		/// <summary>
		/// An alias shares its target's number, so ResponseCodeType.Failure ==
		/// ResponseCodeType.Declined is true, and ToString() or Enum.GetName on 100 may give any
		/// name bound to that value rather than necessarily Declined.
		/// </summary>
		Failure = Declined,
		Failed = Declined,
		Error = GatewayError,
		ERROR = GatewayError,
		Exception = GatewayError,
		SystemError = GatewayError,
		Unknown = GatewayError,
	}

	/// <summary>
	///     Available account types.
	/// </summary>
	public enum AccountType
	{
		/// <summary>
		///     A checking account.
		/// </summary>
		Checking = 1,

		/// <summary>
		///     A savings account.
		/// </summary>
		Savings = 2,
	}

	/// <summary>
	/// Five distinct results, ExactMatch 1, AddressMatchOnly 100, PostalCodeMatchOnly 101, Declined
	/// 200 and NotAvailable 300; every alias below equals one of these, e.g. Partial and
	/// StreetMatch are both 100.
	/// </summary>
	public enum AvsResponseCodeType
	{
		ExactMatch = 1,

		AddressMatchOnly = 100,

		PostalCodeMatchOnly = 101,

		Declined = 200,

		NotAvailable = 300,

		// Names the connectors use for the same results.
		Match = ExactMatch,
		Success = ExactMatch,
		StreetMatch = AddressMatchOnly,
		Partial = AddressMatchOnly,
		PostalCodeMatch = PostalCodeMatchOnly,
		NoMatch = Declined,
		No = Declined,
		Failure = Declined,
		Unavailable = NotAvailable,
		Unknown = NotAvailable,
		NotProcessed = NotAvailable,
	}

	/// <summary>
	/// Three distinct results, 1, 100 and 200; the aliases below compare equal to them, so
	/// CvvResponseCodeType.Unknown == CvvResponseCodeType.NotAvailable.
	/// </summary>
	public enum CvvResponseCodeType
	{
		Match = 1,
		NoMatch = 100,
		NotAvailable = 200,
		// Names the connectors use for the same results.
		Success = Match,
		Failure = NoMatch,
		Unknown = NotAvailable,
		NotProcessed = NotAvailable,
	}

	/// <summary>
	/// Plain sequential values 1 to 8, not flags, so one value names exactly one channel; 0 is not
	/// a named member.
	/// </summary>
	public enum PaymentChannelType
	{
		Telephone = 1,
		Internet = 2,
		InPerson = 3,
		Mail = 4,
		Fax = 5,
		Recurring = 6,
		Mobile = 7,
		BankTransfer = 8,
	}

	/// <summary>
	/// Abstract base for payment connectors. Every operation is a virtual method that throws unless
	/// a subclass overrides it, and SupportedMethods holds a SupportedMethodFlag combination such
	/// as Purchase | Refund (4096 + 16384 = 20480), which a subclass sets for the operations it
	/// implements. The static helpers need no instance and can be called before any connector is
	/// built.
	/// </summary>
	public abstract class Processor
	{
		/// <summary>
		/// 30000 ms is 30 seconds; the setter stores any int as given, with no range check.
		/// </summary>
		private int timeout = 30000;

		/// <summary>
		///     Gets or sets the methods which are supported by the processor.
		/// </summary>
		/// <value>The supported methods.</value>
		public SupportedMethodFlag SupportedMethods { get; set; }

		/// <summary>
		///     Gets or sets the timeout in milliseconds to wait for the API to respond.
		/// </summary>
		public int Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}

		/// <summary>
		///     Authenticates a user's access token for use with other API calls.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual AuthenticationResponse Authenticate(AuthenticationRequest request)
		{
			// Calling an operation that a subclass did not override raises NotImplementedException
			// here rather than returning a response object.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Takes the same AuthenticationRequest and returns the same AuthenticationResponse type as
		/// Authenticate, so a subclass can implement either or both.
		/// </summary>
		public virtual AuthenticationResponse PostAuthenticate(AuthenticationRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Refresh an access token.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual RefreshAccessTokenResponse RefreshAccessToken(RefreshAccessTokenRequest request)
		{
			// Throws until overridden, like every other operation in this class.
			throw new NotImplementedException();
		}

		/// <summary>
		///     Invoices a customer.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual InvoiceResponse Invoice(InvoiceRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Starts a session with the gateway (e.g. a client token or payment session).
		/// </summary>
		public virtual InitializeResponse Initialize(InitializeRequest request)
		{
			// Base behaviour only throws; a connector that needs a session overrides this and
			// marks Initialize in SupportedMethods.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Uses the AuthorizationRequest and AuthorizationResponse types of Authorize; PostPurchase
		/// below does the same with the Purchase types.
		/// </summary>
		public virtual AuthorizationResponse PostAuthorize(AuthorizationRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual PurchaseResponse PostPurchase(PurchaseRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Notification has its own request and response types, unlike the Post* pairs.
		/// </summary>
		public virtual NotificationResponse Notification(NotificationRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Authorize, Purchase, Capture, Void and Refund each take their own request type and
		/// return their own response type, and all throw until overridden.
		/// </summary>
		public virtual AuthorizationResponse Authorize(AuthorizationRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual PurchaseResponse Purchase(PurchaseRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual CaptureResponse Capture(CaptureRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual VoidResponse Void(VoidRequest request)
		{
			throw new NotImplementedException();
		}

		public virtual RefundResponse Refund(RefundRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Creates a payment for an existing customer.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Deletes an existing customer's payment.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Updates an existing customer's payment.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		///     Gets an existing customer's payments.
		/// </summary>
		/// <param name="request">The processor request.</param>
		/// <returns>The processor response.</returns>
		public virtual GetPaymentsResponse GetPayments(GetPaymentsRequest request)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Reads only the leading digits and tests brands in the order written, returning the first
		/// that matches, so order settles overlaps; e.g. 5610... returns Bankcard before the
		/// broader 56 Maestro rule is reached. Length and checksum are not checked here, and a null
		/// number throws from StartsWith.
		/// </summary>
		public static CreditCardType GetCreditCardTypeByCardNumber(string cardNumber)
		{
			//
			//34, 37 - American Express
			//
			if (cardNumber.StartsWith("34") || cardNumber.StartsWith("37"))
			{
				return CreditCardType.AmericanExpress;
			}

			//
			//5610, 560221-560225 - Bankcard
			//known as Austrailian bankcard
			//
			if (cardNumber.StartsWith("5610") || Regex.Match(cardNumber, "^56022[1-5]").Success)
			{
				// Tested before Maestro, whose two-digit 56 prefix would otherwise also match 5610
				// and 560221 to 560225.
				return CreditCardType.Bankcard;
			}

			//
			//622126-622925, 624000-626999, 628200-628899 - China UnionPay
			//
			if (Regex.Match(cardNumber, "^622[1-9]").Success || Regex.Match(cardNumber, "^62[4-6]").Success || Regex.Match(cardNumber, "^628[2-8]").Success)
			{
				// These regexes test three or four leading digits, so each matches a whole block;
				// e.g. ^62[4-6] matches any number starting 624, 625 or 626.
				return CreditCardType.ChinaUnionPay;
			}

			//
			//300-305, 2014, 2149 - Diners Club Card
			//
			if (Regex.Match(cardNumber, "^30[0-5]").Success || cardNumber.StartsWith("2014") || cardNumber.StartsWith("2149"))
			{
				// Only 300 to 305 are claimed here; numbers starting 36 fall through to the
				// MasterCard rule further down.
				return CreditCardType.DinersClub;
			}
			
			//
			//6011, 644-649, 65 - Discover
			//
			if (cardNumber.StartsWith("6011") || Regex.Match(cardNumber, "^64[4-9]").Success || cardNumber.StartsWith("65"))
			{
				return CreditCardType.Discover;
			}

			//
			//637-639 - InstaPayment
			//
			if (Regex.Match(cardNumber, "^63[7-9]").Success)
			{
				return CreditCardType.InstaPayment;
			}

			//
			//352, 353
			//354, 355
			//356, 357
			//358
			//
			if (Regex.Match(cardNumber, "^35[2-8]").Success)
			{
				return CreditCardType.JCB;
			}

			//
			//6304, 6706, 6709, 6771 - Laser
			//
			if (cardNumber.StartsWith("6304") || cardNumber.StartsWith("6706") || cardNumber.StartsWith("6709") || cardNumber.StartsWith("6771"))
			{
				// 6304 is claimed here, before the Maestro and Solo rules are tested.
				return CreditCardType.Laser;
			}

			//
			//5018, 5020, 5038, 56, 6759, 6761, 6763 - Maestro
			//
			if (cardNumber.StartsWith("5018") || cardNumber.StartsWith("5020") || cardNumber.StartsWith("5038") || cardNumber.StartsWith("56") || cardNumber.StartsWith("6759") || cardNumber.StartsWith("6761") || cardNumber.StartsWith("6763"))
			{
				// 56 is a two-digit prefix, so any number starting 56 that the Bankcard rule did
				// not take returns Maestro here.
				return CreditCardType.Maestro;
			}

			//
			//https://www.bintable.com/search?q=%22Card%20Should%20be%20debit%22#paginationset-1
			//
			if (cardNumber.StartsWith("500235") || cardNumber.StartsWith("500766") || cardNumber.StartsWith("501012") ||
				cardNumber.StartsWith("502123") || cardNumber.StartsWith("503615") || cardNumber.StartsWith("504834") ||
				cardNumber.StartsWith("510087") || cardNumber.StartsWith("510259") || cardNumber.StartsWith("510782") ||
				cardNumber.StartsWith("5108") || cardNumber.StartsWith("510840") || cardNumber.StartsWith("510875") ||
				cardNumber.StartsWith("510982") || cardNumber.StartsWith("512127") || cardNumber.StartsWith("514250") ||
				cardNumber.StartsWith("514700") || cardNumber.StartsWith("515854") || cardNumber.StartsWith("516361") ||
				cardNumber.StartsWith("516366") || cardNumber.StartsWith("517869") || cardNumber.StartsWith("518868") ||
				cardNumber.StartsWith("519244") || cardNumber.StartsWith("519463") || cardNumber.StartsWith("5141") ||
				cardNumber.StartsWith("5149") || cardNumber.StartsWith("5151") || cardNumber.StartsWith("5177") ||
				cardNumber.StartsWith("5179") || cardNumber.StartsWith("5182") || cardNumber.StartsWith("5217") ||
				cardNumber.StartsWith("5236") || cardNumber.StartsWith("525678") || cardNumber.StartsWith("5262") ||
				cardNumber.StartsWith("526219") || cardNumber.StartsWith("526224") || cardNumber.StartsWith("5264") ||
				cardNumber.StartsWith("526418") || cardNumber.StartsWith("526471") || cardNumber.StartsWith("526495") ||
				cardNumber.StartsWith("526702") || cardNumber.StartsWith("526790") || cardNumber.StartsWith("527434") ||
				cardNumber.StartsWith("5275") || cardNumber.StartsWith("528013") || cardNumber.StartsWith("5287") ||
				cardNumber.StartsWith("529512") || cardNumber.StartsWith("529964") || cardNumber.StartsWith("529965") ||
				cardNumber.StartsWith("529966") || cardNumber.StartsWith("5303") || cardNumber.StartsWith("531445") ||
				cardNumber.StartsWith("531496") || cardNumber.StartsWith("5322") || cardNumber.StartsWith("532561") ||
				cardNumber.StartsWith("532700") || cardNumber.StartsWith("532737") || cardNumber.StartsWith("533389") ||
				cardNumber.StartsWith("536409") || cardNumber.StartsWith("537196") || cardNumber.StartsWith("539738") ||
				cardNumber.StartsWith("5399") || cardNumber.StartsWith("539941") || cardNumber.StartsWith("539923") ||
				cardNumber.StartsWith("5409") || cardNumber.StartsWith("541592") || cardNumber.StartsWith("541597") ||
				cardNumber.StartsWith("538670") || cardNumber.StartsWith("542432") || cardNumber.StartsWith("542542") ||
				cardNumber.StartsWith("5443") || cardNumber.StartsWith("544440") || cardNumber.StartsWith("544448") ||
				cardNumber.StartsWith("544602") || cardNumber.StartsWith("544917") || cardNumber.StartsWith("544927") ||
				cardNumber.StartsWith("545045") || cardNumber.StartsWith("545250") || cardNumber.StartsWith("5455") ||
				cardNumber.StartsWith("545511") || cardNumber.StartsWith("5459") || cardNumber.StartsWith("545955") ||
				cardNumber.StartsWith("546405") || cardNumber.StartsWith("546540") || cardNumber.StartsWith("546528") ||
				cardNumber.StartsWith("548280") || cardNumber.StartsWith("548673") || cardNumber.StartsWith("548901") ||
				cardNumber.StartsWith("548912") || cardNumber.StartsWith("548913") || cardNumber.StartsWith("550988") ||
				cardNumber.StartsWith("551128") || cardNumber.StartsWith("551167") || cardNumber.StartsWith("551915") ||
				cardNumber.StartsWith("552724") || cardNumber.StartsWith("553823") || cardNumber.StartsWith("554346") ||
				cardNumber.StartsWith("554827") || cardNumber.StartsWith("557071") || cardNumber.StartsWith("557300") ||
				cardNumber.StartsWith("557505") || cardNumber.StartsWith("557510") || cardNumber.StartsWith("557513") ||
				cardNumber.StartsWith("557552") || cardNumber.StartsWith("557615") || cardNumber.StartsWith("557905") ||
				cardNumber.StartsWith("557907") || cardNumber.StartsWith("558158") || cardNumber.StartsWith("558108"))
			{
				// Must stay ahead of the MasterCard rule, whose ^5[1-5] pattern matches most of
				// these prefixes (e.g. 510087); placed after it, they would return MasterCard.
				return CreditCardType.MasterCardDebit;
			}

			//
			//36, 2[2-7], 5[1-5] - Master Card
			//
			if (cardNumber.StartsWith("36") || Regex.Match(cardNumber, "^2[2-7]").Success || Regex.Match(cardNumber, "^5[1-5]").Success)
			{
				// ^2[2-7] and ^5[1-5] match on two digits, so e.g. 2221... and 5500... both return
				// MasterCard; 36 is also counted as MasterCard here.
				return CreditCardType.MasterCard;
			}

			//
			//6334, 6767 - Solo
			//
			if (cardNumber.StartsWith("6334") || cardNumber.StartsWith("6767"))
			{
				return CreditCardType.Solo;
			}

			//
			//4903, 4905, 4911, 4936, 564182, 633110, 6333, 6759 -  Switch
			//
			if (cardNumber.StartsWith("4903") || cardNumber.StartsWith("4905") || cardNumber.StartsWith("4911") || cardNumber.StartsWith("4936") || cardNumber.StartsWith("564182") || cardNumber.StartsWith("633110") || cardNumber.StartsWith("6333") || cardNumber.StartsWith("6759"))
			{
				// Tested before Visa Debit, so numbers starting 4903, 4905, 4911 or 4936 return
				// Switch.
				return CreditCardType.Switch;
			}

			//
			//VISA DEBIT
			//
			if (cardNumber.StartsWith("401106") || cardNumber.StartsWith("401180") || cardNumber.StartsWith("4013") ||
				cardNumber.StartsWith("401795") || cardNumber.StartsWith("402802") || cardNumber.StartsWith("4029") ||
				cardNumber.StartsWith("4035") || cardNumber.StartsWith("403897") || cardNumber.StartsWith("404137") ||
				cardNumber.StartsWith("404645") || cardNumber.StartsWith("405625") || cardNumber.StartsWith("405670") ||
				cardNumber.StartsWith("405919") || cardNumber.StartsWith("4060") || cardNumber.StartsWith("406632") ||
				cardNumber.StartsWith("407441") || cardNumber.StartsWith("409908") || cardNumber.StartsWith("410773") ||
				cardNumber.StartsWith("411636") || cardNumber.StartsWith("4117") || cardNumber.StartsWith("411773") ||
				cardNumber.StartsWith("4124") || cardNumber.StartsWith("412984") || cardNumber.StartsWith("412985") ||
				cardNumber.StartsWith("414051") || cardNumber.StartsWith("414588") || cardNumber.StartsWith("415231") ||
				cardNumber.StartsWith("415461") || cardNumber.StartsWith("415981") || cardNumber.StartsWith("416724") ||
				cardNumber.StartsWith("418238") || cardNumber.StartsWith("418370") || cardNumber.StartsWith("419672") ||
				cardNumber.StartsWith("420719") || cardNumber.StartsWith("420767") || cardNumber.StartsWith("420792") ||
				cardNumber.StartsWith("420841") || cardNumber.StartsWith("420984") || cardNumber.StartsWith("4213") ||
				cardNumber.StartsWith("421323") || cardNumber.StartsWith("421324") || cardNumber.StartsWith("421337") ||
				cardNumber.StartsWith("421338") || cardNumber.StartsWith("421355") || cardNumber.StartsWith("421473") ||
				cardNumber.StartsWith("421494") || cardNumber.StartsWith("4216") || cardNumber.StartsWith("421630") ||
				cardNumber.StartsWith("421689") || Regex.Match(cardNumber, "^42176[4-6]").Success ||
				cardNumber.StartsWith("422127") || cardNumber.StartsWith("4238") || cardNumber.StartsWith("423953") ||
				cardNumber.StartsWith("423966") || cardNumber.StartsWith("4251") || cardNumber.StartsWith("425435") ||
				cardNumber.StartsWith("425436") || cardNumber.StartsWith("4256") || cardNumber.StartsWith("425914") ||
				cardNumber.StartsWith("426579") || cardNumber.StartsWith("427342") || cardNumber.StartsWith("427557") ||
				cardNumber.StartsWith("428208") || cardNumber.StartsWith("428332") || cardNumber.StartsWith("428418") ||
				cardNumber.StartsWith("428454") || cardNumber.StartsWith("429475") || cardNumber.StartsWith("4298") ||
				cardNumber.StartsWith("430552") || cardNumber.StartsWith("430605") || cardNumber.StartsWith("430763") ||
				cardNumber.StartsWith("4312") || cardNumber.StartsWith("431239") || cardNumber.StartsWith("431930") ||
				cardNumber.StartsWith("431931") || cardNumber.StartsWith("431932") || cardNumber.StartsWith("431935") ||
				cardNumber.StartsWith("431940") || cardNumber.StartsWith("431947") || Regex.Match(cardNumber, "^43262[4-9]").Success ||
				cardNumber.StartsWith("432630") || cardNumber.StartsWith("432732") || cardNumber.StartsWith("432901") ||
				cardNumber.StartsWith("432937") || cardNumber.StartsWith("432938") || cardNumber.StartsWith("432938") ||
				cardNumber.StartsWith("432995") || cardNumber.StartsWith("433991") || cardNumber.StartsWith("434256") ||
				cardNumber.StartsWith("434257") || cardNumber.StartsWith("434258") || cardNumber.StartsWith("435225") ||
				cardNumber.StartsWith("4356") || Regex.Match(cardNumber, "^43568[1-9]").Success ||
				cardNumber.StartsWith("435690") || cardNumber.StartsWith("435760") || cardNumber.StartsWith("436618") ||
				cardNumber.StartsWith("436742") || cardNumber.StartsWith("437737") || cardNumber.StartsWith("4382") ||
				cardNumber.StartsWith("441104") || cardNumber.StartsWith("442729") || cardNumber.StartsWith("442730") ||
				cardNumber.StartsWith("442742") || cardNumber.StartsWith("442790") || cardNumber.StartsWith("4430") ||
				cardNumber.StartsWith("4435") || cardNumber.StartsWith("443420") || cardNumber.StartsWith("443438") ||
				cardNumber.StartsWith("443469") || cardNumber.StartsWith("4451") || cardNumber.StartsWith("445785") ||
				cardNumber.StartsWith("446053") || cardNumber.StartsWith("446106") || cardNumber.StartsWith("446157") ||
				cardNumber.StartsWith("446261") || cardNumber.StartsWith("446268") || cardNumber.StartsWith("446272") ||
				cardNumber.StartsWith("446274") || cardNumber.StartsWith("446277") || cardNumber.StartsWith("446278") ||
				cardNumber.StartsWith("446279") || cardNumber.StartsWith("446291") || cardNumber.StartsWith("4470") ||
				cardNumber.StartsWith("447452") || cardNumber.StartsWith("4479") || cardNumber.StartsWith("447935") ||
				cardNumber.StartsWith("448027") || cardNumber.StartsWith("448156") || cardNumber.StartsWith("448360") ||
				cardNumber.StartsWith("4489") || cardNumber.StartsWith("4490") || cardNumber.StartsWith("4492") ||
				cardNumber.StartsWith("449533") || cardNumber.StartsWith("4506") || cardNumber.StartsWith("4506") ||
				cardNumber.StartsWith("450605") || cardNumber.StartsWith("450634") || cardNumber.StartsWith("4507") ||
				cardNumber.StartsWith("450875") || cardNumber.StartsWith("451368") || cardNumber.StartsWith("4536") ||
				cardNumber.StartsWith("453978") || cardNumber.StartsWith("453979") || cardNumber.StartsWith("454202") ||
				cardNumber.StartsWith("4543") || cardNumber.StartsWith("454313") || cardNumber.StartsWith("454361") ||
				cardNumber.StartsWith("454434") || cardNumber.StartsWith("454742") || cardNumber.StartsWith("4549") ||
				cardNumber.StartsWith("4551") || cardNumber.StartsWith("455451") || cardNumber.StartsWith("4557") ||
				cardNumber.StartsWith("455788") || cardNumber.StartsWith("4560") || cardNumber.StartsWith("456351") ||
				cardNumber.StartsWith("456403") || cardNumber.StartsWith("456406") || cardNumber.StartsWith("456413") ||
				cardNumber.StartsWith("456414") || cardNumber.StartsWith("456432") || cardNumber.StartsWith("456445") ||
				cardNumber.StartsWith("456475") || cardNumber.StartsWith("456726") || cardNumber.StartsWith("456735") ||
				cardNumber.StartsWith("456738") || cardNumber.StartsWith("4568") || cardNumber.StartsWith("4569") ||
				cardNumber.StartsWith("458109") || cardNumber.StartsWith("458440") || cardNumber.StartsWith("4585") ||
				cardNumber.StartsWith("460005") || cardNumber.StartsWith("462239") || cardNumber.StartsWith("462263") ||
				cardNumber.StartsWith("462288") || cardNumber.StartsWith("464944") || cardNumber.StartsWith("465345") ||
				cardNumber.StartsWith("465858") || cardNumber.StartsWith("465859") || cardNumber.StartsWith("465861") ||
				cardNumber.StartsWith("465901") || cardNumber.StartsWith("465904") || cardNumber.StartsWith("465921") ||
				cardNumber.StartsWith("465942") || cardNumber.StartsWith("465943") || cardNumber.StartsWith("465944") ||
				cardNumber.StartsWith("465946") || cardNumber.StartsWith("468805") || cardNumber.StartsWith("469568") ||
				cardNumber.StartsWith("470132") || cardNumber.StartsWith("470758") || cardNumber.StartsWith("472409") ||
				cardNumber.StartsWith("473099") || cardNumber.StartsWith("4736") || cardNumber.StartsWith("4744") ||
				cardNumber.StartsWith("474480") || cardNumber.StartsWith("475034") || cardNumber.StartsWith("475055") ||
				cardNumber.StartsWith("475110") || cardNumber.StartsWith("475114") || cardNumber.StartsWith("475116") ||
				cardNumber.StartsWith("475117") || cardNumber.StartsWith("475118") || cardNumber.StartsWith("475126") ||
				Regex.Match(cardNumber, "^47512[7-9]").Success || cardNumber.StartsWith("475130") ||
				cardNumber.StartsWith("475131") || cardNumber.StartsWith("475132") || cardNumber.StartsWith("475423") ||
				cardNumber.StartsWith("475637") || cardNumber.StartsWith("475714") || cardNumber.StartsWith("475747") ||
				cardNumber.StartsWith("4760") || Regex.Match(cardNumber, "^476[1-4]").Success ||
				cardNumber.StartsWith("476225") || cardNumber.StartsWith("476559") || cardNumber.StartsWith("477462") ||
				cardNumber.StartsWith("477548") || cardNumber.StartsWith("477596") || cardNumber.StartsWith("4779") ||
				cardNumber.StartsWith("477915") || cardNumber.StartsWith("478200") || cardNumber.StartsWith("478880") ||
				cardNumber.StartsWith("479056") || cardNumber.StartsWith("479213") || cardNumber.StartsWith("479293") ||
				cardNumber.StartsWith("479348") || cardNumber.StartsWith("4797") || cardNumber.StartsWith("479884") ||
				cardNumber.StartsWith("4800") || cardNumber.StartsWith("480119") || cardNumber.StartsWith("480686") ||
				cardNumber.StartsWith("4828") || cardNumber.StartsWith("482840") || cardNumber.StartsWith("483512") ||
				cardNumber.StartsWith("483531") || cardNumber.StartsWith("483564") || cardNumber.StartsWith("4841") ||
				cardNumber.StartsWith("484823") || cardNumber.StartsWith("485342") || cardNumber.StartsWith("4854") ||
				cardNumber.StartsWith("485414") || cardNumber.StartsWith("485415") || cardNumber.StartsWith("485751") ||
				cardNumber.StartsWith("486290") || cardNumber.StartsWith("4892") || cardNumber.StartsWith("490077") ||
				cardNumber.StartsWith("490292") || cardNumber.StartsWith("4903") || cardNumber.StartsWith("4905") ||
				cardNumber.StartsWith("4909") || cardNumber.StartsWith("4911") || cardNumber.StartsWith("491859") ||
				cardNumber.StartsWith("4921") || cardNumber.StartsWith("492181") || cardNumber.StartsWith("492182") ||
				cardNumber.StartsWith("492183") || cardNumber.StartsWith("492184") || cardNumber.StartsWith("4925") ||
				cardNumber.StartsWith("4929") || cardNumber.StartsWith("493414") || cardNumber.StartsWith("4936") ||
				cardNumber.StartsWith("494120") || cardNumber.StartsWith("495055") || cardNumber.StartsWith("497766") ||
				cardNumber.StartsWith("498022") || cardNumber.StartsWith("498864") || cardNumber.StartsWith("498857") ||
				cardNumber.StartsWith("499811"))
			{
				// Mixes four- and six-digit prefixes with a few regex ranges, e.g. ^47512[7-9] for
				// 475127 to 475129; a match on any one entry returns VisaDebit.
				return CreditCardType.VisaDebit;
			}

			//
			//VISA ELECTRON
			//
			if (cardNumber.StartsWith("4026") || cardNumber.StartsWith("417500") || cardNumber.StartsWith("4405") ||
				cardNumber.StartsWith("4508") || cardNumber.StartsWith("453904") || cardNumber.StartsWith("456716") ||
				cardNumber.StartsWith("4741") || cardNumber.StartsWith("479056") || cardNumber.StartsWith("479731") ||
				cardNumber.StartsWith("483564") || cardNumber.StartsWith("4844") || cardNumber.StartsWith("4913") ||
				cardNumber.StartsWith("491511") || cardNumber.StartsWith("491566") || cardNumber.StartsWith("4917") ||
				cardNumber.StartsWith("491859") || cardNumber.StartsWith("4935") || cardNumber.StartsWith("494114"))
			{
				// Reached only by numbers that no rule above matched; e.g. 4026... is not on the
				// debit list and returns VisaElectron here.
				return CreditCardType.VisaElectron;
			}
			
			//
			//4 - Visa
			//
			if (cardNumber.StartsWith("4"))
			{
				// Catch-all for any remaining number starting with 4, so a Visa number on neither
				// the debit nor the Electron list is reported as plain Visa.
				return CreditCardType.Visa;
			}

			// Returned for any prefix no rule matches, e.g. 9..., and for an empty string, since
			// StartsWith with a non-empty value and every ^ pattern are false on it.
			return CreditCardType.Unknown;
		}

		/// <summary>
		/// Luhn check: walks digits from the right, replaces every second one (starting with the
		/// second from the right) by the digit sum of its double, and passes when the total is a
		/// multiple of 10.
		/// </summary>
		public static bool ValidateCreditCardNumber(string cardNumber)
		{
			try
			{
				// A step of 2 selects every second digit for doubling.
				const int Multiplier = 2;
				// Entry d is the digit sum of 2d minus d, so adding d and then this entry gives
				// the doubled digit's sum; e.g. for 7, 2 * 7 = 14 gives 1 + 4 = 5, and 7 + (-2) =
				// 5.
				int[] singleDigitAdjustment = new int[10] { 0, 1, 2, 3, 4, -4, -3, -2, -1, 0 };

				int sum = 0;

				char[] digits = cardNumber.ToCharArray();
				for (int i = digits.Length - 1; i > -1; i--)
				{
					// Subtracting 48, the code of '0', turns '0' to '9' into 0 to 9; any other
					// character gives a value outside that range.
					int digit = digits[i] - 48;
					sum += digit;

					// i - digits.Length is always negative, and C# keeps the dividend's sign in %,
					// so the result is 0 only on the second, fourth and further digits from the
					// right. For "18", i = 1 gives -1 and 8 is added once, i = 0 gives -2 and 1 is
					// doubled to 2, total 10, which passes.
					if (((i - digits.Length) % Multiplier) == 0)
						sum += singleDigitAdjustment[digit];
				}

				// A valid number's total is a multiple of 10; an empty string leaves the sum at 0
				// and so passes.
				return ((sum % 10) == 0);
			}
			catch
			{
				// Reached for a null input, or when a non-digit falls on a doubled position, where
				// its value indexes outside the table.
				return false;
			}
		}

		/// <summary>
		/// ABA checksum: nine digits weighted 3, 7, 1 repeating must sum to a multiple of 10.
		/// </summary>
		public static bool ValidateRoutingNumber(string routingNumber)
		{
			int nr = int.Parse(routingNumber);

			// The number must be nine digits; its first may be 0 (021000021), which the parsed value
			// drops, so the text's length is checked. int.Parse throws on null, empty or non-numeric
			// input instead of returning false.
			if (routingNumber.Length != 9 || nr < 0) return false;

			// Peels digits from the left: nr / 10^8 is the first, and each (nr % 10^k) / 10^(k-1)
			// is the next; for 021000021 the parsed 21000021 yields 0, 2, 1, 0, 0, 0, 0, 2, 1.
			int[] digit = new int[9] {
				nr / 100000000,
				(nr % 100000000) / 10000000,
				(nr % 10000000) / 1000000,
				(nr % 1000000) / 100000,
				(nr % 100000) / 10000,
				(nr % 10000) / 1000,
				(nr % 1000) / 100,
				(nr % 100) / 10,
				(nr % 10) / 1,
			};

			// For 021000021 the weighted sum is 3*0 + 7*2 + 1 + 0 + 0 + 0 + 3*0 + 7*2 + 1 = 30, a
			// multiple of 10, so it passes.
			int sum =
				+3 * digit[0] +
				7 * digit[1] +
				digit[2] +
				3 * digit[3] +
				7 * digit[4] +
				digit[5] +
				3 * digit[6] +
				7 * digit[7] +
				digit[8];

			return (sum % 10) == 0;
		}
	}
}
