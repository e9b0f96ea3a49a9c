/*
 * A data-source parameter that reads its value with DataBinder.Eval, using PropertyName as the
 * expression, from the nearest Page that encloses the control owning the parameter.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Web.UI.WebControls
{
    public class PageControlParameter : Parameter
    {
        protected override object Evaluate(HttpContext context, Control control)
        {
            if (control == null)
            {
                return null;
            }
            Control parentContext = control;
            // Climbs Parent links, starting with the control itself; a control not yet attached to
            // any page yields null.
            while (!(parentContext is Page))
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
