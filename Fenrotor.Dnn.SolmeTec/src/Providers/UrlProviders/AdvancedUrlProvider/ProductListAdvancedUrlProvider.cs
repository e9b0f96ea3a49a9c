using System;
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider
{
	/// <summary>
	/// The advanced URL provider for the product list page URLs.
	/// </summary>
	[Serializable]
	public class ProductListAdvancedUrlProvider : global::Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider.AdvancedUrlProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProductListAdvancedUrlProvider"/> class.
		/// </summary>
		public ProductListAdvancedUrlProvider()
			: base(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID)
		{

		}
	}
}
