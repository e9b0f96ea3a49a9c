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
	} // Processor
}
