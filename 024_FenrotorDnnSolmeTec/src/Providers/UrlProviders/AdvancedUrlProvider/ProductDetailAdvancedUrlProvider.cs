using System;
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider
{
	/// <summary>
	/// The advanced URL provider for the product detail page URLs.
	/// </summary>
	[Serializable]
	public class ProductDetailAdvancedUrlProvider : AdvancedUrlProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProductDetailAdvancedUrlProvider"/> class.
		/// </summary>
		public ProductDetailAdvancedUrlProvider()
			: base()
		{

		}
	}
}
