namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard14
{
	public partial class Display
	{
		/// <summary>
		/// Start of the client script that opens a URL in a DNN modal pop-up; the caller appends
		/// the URL and "');return false;".
		/// </summary>
		private const string OpenInModalPopUpScript = "dnnModal.show('";

		/// <summary>
		/// Start of the client script that opens a URL in a new window; the caller appends the URL
		/// and "');return false;".
		/// </summary>
		private const string OpenInNewWindowScript = "window.open('";
	}
}
