using System;
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider
{
	/// <summary>
	/// The advanced URL provider for the product detail page URLs.
	/// </summary>
	[Serializable]
	public class ProductDetailAdvancedUrlProvider : global::Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider.AdvancedUrlProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProductDetailAdvancedUrlProvider"/> class.
		/// </summary>
		public ProductDetailAdvancedUrlProvider()
			: base(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID)
		{

		}
	}
}
