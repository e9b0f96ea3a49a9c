/*
 * Exposes Util.FindControlRecursiveByMatchingType as an extension method on Control, passing the
 * control and id through unchanged.
 */
using System.Web.UI;

namespace Fenrotor.Web.UI.WebControls
{
    public static class ControlExtensions
    {
        public static T FindControlRecursiveByMatchingType<T>(this Control control, string id)
            where T : Control
        {
            return Util.FindControlRecursiveByMatchingType<T>(control, id);
        }
    }
}
