/*
 * One currency a store offers, with a culture code, an exchange rate and a primary flag.
 */
namespace Fenrotor.Channel
{
	public class Currency
	{
		public string CultureCode { get; set; }
		public decimal ExchangeRate { get; set; }
		public bool PrimaryCurrency { get; set; }
	
	}
	
}
