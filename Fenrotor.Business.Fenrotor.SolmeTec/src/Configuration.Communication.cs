/*
 * Holds seven optional mail templates as XML, each in a field behind a property that LINQ to SQL
 * maps to an Xml column and that the data contract serializer writes as members 261 to 267. Every
 * setter follows one pattern: it compares the new element with the stored one, and only on a
 * difference calls SendPropertyChanging, stores the value, then calls SendPropertyChanged with the
 * property's own name.
 */
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
	/// <summary>
	/// The templates of the order mails, one per mail with its Communication...EmailActive switch, kept
	/// like the product variant mails' templates: a localized rule, xslt or data (see
	/// CommunicationController.Mails.cs).
	/// </summary>
	public partial class Configuration
	{
		/// <summary>
		/// Each field may be null, since the columns are not marked NOT NULL; code reading a
		/// template must allow for a missing one.
		/// </summary>
		private System.Xml.Linq.XElement _CommunicationRightReceiptEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationSalesOrderAlertEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationSalesOrderInvoiceEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationSalesOrderQuoteEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationSalesOrderReceiptEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationSalesPaymentAlertEmailTemplate;
		private System.Xml.Linq.XElement _CommunicationVoucherReceiptEmailTemplate;

		/// <summary>
		/// Storage names the field LINQ to SQL fills directly when it loads a row, so loading skips
		/// the setter and raises no change calls; UpdateCheck.Never keeps this column out of the
		/// optimistic concurrency comparison when a row is updated.
		/// </summary>
		[Column(Storage="_CommunicationRightReceiptEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=261)]
		public System.Xml.Linq.XElement CommunicationRightReceiptEmailTemplate {
			get {
				return this._CommunicationRightReceiptEmailTemplate;
			}

			set {
				// XElement does not overload !=, so this compares references: assigning an equal
				// but separate element counts as a change, while editing the stored element in
				// place never reaches the setter and raises nothing.
				if ((this._CommunicationRightReceiptEmailTemplate != value)) {
					// This runs while the field still holds the old element, and the changed call
					// runs after the new one is stored; swapping the two would let handlers of the
					// first call see the new value.
					this.SendPropertyChanging();
					this._CommunicationRightReceiptEmailTemplate = value;
					this.SendPropertyChanged("CommunicationRightReceiptEmailTemplate");
				}
			}
		}

		[Column(Storage="_CommunicationSalesOrderAlertEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=262)]
		public System.Xml.Linq.XElement CommunicationSalesOrderAlertEmailTemplate {
			get {
				return this._CommunicationSalesOrderAlertEmailTemplate;
			}

			set {
				if ((this._CommunicationSalesOrderAlertEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderAlertEmailTemplate = value;
					this.SendPropertyChanged("CommunicationSalesOrderAlertEmailTemplate");
				}
			}
		}

		[Column(Storage="_CommunicationSalesOrderInvoiceEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=263)]
		public System.Xml.Linq.XElement CommunicationSalesOrderInvoiceEmailTemplate {
			get {
				return this._CommunicationSalesOrderInvoiceEmailTemplate;
			}

			set {
				if ((this._CommunicationSalesOrderInvoiceEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderInvoiceEmailTemplate = value;
					this.SendPropertyChanged("CommunicationSalesOrderInvoiceEmailTemplate");
				}
			}
		}

		[Column(Storage="_CommunicationSalesOrderQuoteEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=264)]
		public System.Xml.Linq.XElement CommunicationSalesOrderQuoteEmailTemplate {
			get {
				return this._CommunicationSalesOrderQuoteEmailTemplate;
			}

			set {
				if ((this._CommunicationSalesOrderQuoteEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderQuoteEmailTemplate = value;
					this.SendPropertyChanged("CommunicationSalesOrderQuoteEmailTemplate");
				}
			}
		}

		[Column(Storage="_CommunicationSalesOrderReceiptEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=265)]
		public System.Xml.Linq.XElement CommunicationSalesOrderReceiptEmailTemplate {
			get {
				return this._CommunicationSalesOrderReceiptEmailTemplate;
			}

			set {
				if ((this._CommunicationSalesOrderReceiptEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesOrderReceiptEmailTemplate = value;
					this.SendPropertyChanged("CommunicationSalesOrderReceiptEmailTemplate");
				}
			}
		}

		[Column(Storage="_CommunicationSalesPaymentAlertEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=266)]
		public System.Xml.Linq.XElement CommunicationSalesPaymentAlertEmailTemplate {
			get {
				return this._CommunicationSalesPaymentAlertEmailTemplate;
			}

			set {
				if ((this._CommunicationSalesPaymentAlertEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationSalesPaymentAlertEmailTemplate = value;
					this.SendPropertyChanged("CommunicationSalesPaymentAlertEmailTemplate");
				}
			}
		}

		/// <summary>
		/// Order 267 is the highest member number in these two parts of the class, so a new
		/// serialized member added after it needs a larger number to keep the order stable.
		/// </summary>
		[Column(Storage="_CommunicationVoucherReceiptEmailTemplate", DbType="Xml", UpdateCheck=UpdateCheck.Never)]
		[DataMember(Order=267)]
		public System.Xml.Linq.XElement CommunicationVoucherReceiptEmailTemplate {
			get {
				return this._CommunicationVoucherReceiptEmailTemplate;
			}

			set {
				if ((this._CommunicationVoucherReceiptEmailTemplate != value)) {
					this.SendPropertyChanging();
					this._CommunicationVoucherReceiptEmailTemplate = value;
					this.SendPropertyChanged("CommunicationVoucherReceiptEmailTemplate");
				}
			}
		}
	}
}
