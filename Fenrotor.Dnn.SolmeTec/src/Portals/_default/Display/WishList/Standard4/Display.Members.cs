using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard4
{
    public partial class Display
    {
        /// <summary>
        /// The store's image handler, ready for its query ("path=" the image under the site root).
        /// </summary>
        private string StorefrontImageHandlerURL
        {
            get { return this.ResolveUrl("~" + Global.FilePaths.ModuleFolder + "ImageHandler.ashx?"); }
        }
    }
}
