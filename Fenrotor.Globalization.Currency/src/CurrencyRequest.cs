#region using Directives
using System;
#endregion

namespace Fenrotor.Globalization.Currency {
	/// <summary>
	/// Marked serializable so a request can be copied or persisted; both codes default to null
	/// until set.
	/// </summary>
	[Serializable()]
	public class CurrencyRequest {
		/// <summary>
		/// The source ISO shortname
		/// </summary>
		public string SourceISOCurrencySymbol { get; set; }

		/// <summary>
		/// The destination ISO shortname
		/// </summary>
		public string TargetISOCurrencySymbol { get; set; }
	}
}
