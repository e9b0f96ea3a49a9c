#region using Directives
#endregion

namespace Fenrotor.Globalization.Currency {
	public class Processor {
		#region Attributes and Properties
		/// <summary>
		/// Timeout defaults to 30000; the value set is stored as given, with no range check.
		/// </summary>
		int timeout = 30000;
		public int Timeout {
			get {
				return this.timeout;
			}
			set {
				this.timeout = value;
			}
		}
		#endregion

		#region GetExchangeRate
		/// <summary>
		/// Gets the rate that converts one unit of the source currency into the target currency.
		/// </summary>
		public virtual CurrencyResponse GetExchangeRate(CurrencyRequest request) {
			throw new System.NotImplementedException();
		}
		#endregion
	} // Processor
}
