/*
 * Razor page base for DotNetNuke views whose model is a CartViewModel type.
 */
using DotNetNuke.Web.Razor;
using DotNetNuke.Web.Client;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Views
{
	using Models;

	/// <summary>
	/// TModel also needs a public parameterless constructor.
	/// </summary>
	public abstract class CartWebViewPage<TModel> : DotNetNukeWebPage<TModel> where TModel : CartViewModel, new()
	{
		/// <summary>
		/// Empty override that replaces the base initialization without calling it.
		/// </summary>
		protected override void InitializePage()
		{
		}
	}
}
