/*
 * A data-source parameter that reads its value with DataBinder.Eval, using PropertyName as the
 * expression, from the nearest UserControl that encloses the owning control.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Web.UI.WebControls
{
    public class UserControlParameter : Parameter
    {
        protected override object Evaluate(HttpContext context, Control control)
        {
            if (control == null)
            {
                return null;
            }
            Control parentContext = control;
            // A Page is not a UserControl, so a control placed directly on a page climbs past it
            // to a null Parent and yields null.
            while (!(parentContext is UserControl))
            {
                if (parentContext.Parent != null)
                {
                    parentContext = parentContext.Parent;
                }
                else
                {
                    return null;
                }
            }
            return DataBinder.Eval(parentContext, this.PropertyName);
        }
        public string PropertyName { get; set; }
    }
}
