/*
 * Page adapter that makes the page load and save its state through an OptimizerPageStatePersister
 * bound to the current page.
 */
using System.Data.Common;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.Adapters;
using System.Web.UI.WebControls;
using System.Configuration.Provider;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    /// <summary>
    /// the Optimizer Page Adapter
    /// </summary>
    public class OptimizerPageAdapter : PageAdapter
    {
        /// <summary>
        /// Creates a new persister on every call, so no persister state is carried between
        /// requests.
        /// </summary>
        public override PageStatePersister GetStatePersister()
        {
            return new OptimizerPageStatePersister(this.Page);
        }
    }
}
