/*
 * Gives module controls a module context that still works when the control's own context is
 * missing or unconfigured, by borrowing the context of the nearest configured ancestor module. It
 * also sets the Gregorian calendar on the request thread's cultures before the normal load runs.
 */
using System;
using System.Web;
using System.Globalization;
using System.Threading;


namespace Fenrotor.Dnn.SyvaTix
{
    public class TaskSchedulerPortalModuleBase : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        public new DotNetNuke.UI.Modules.ModuleInstanceContext ModuleContext
        {
            get
            {
                if (base.ModuleContext != null && base.ModuleContext.Configuration != null) return base.ModuleContext;
                return GetModuleInstance(this);
            }
        }

        /// <summary>
        /// Recurses up the Parent chain, skipping non-module controls and modules without a
        /// configured context, and returns null once it passes the top control.
        /// </summary>
        private DotNetNuke.UI.Modules.ModuleInstanceContext GetModuleInstance(System.Web.UI.Control e)
        {
            if (e == null)
            { return null; }
            
            if (e is DotNetNuke.Entities.Modules.PortalModuleBase)
            {
                if (((DotNetNuke.Entities.Modules.PortalModuleBase)e).ModuleContext == null || ((DotNetNuke.Entities.Modules.PortalModuleBase)e).ModuleContext.Configuration == null) return GetModuleInstance(e.Parent);
                return ((DotNetNuke.Entities.Modules.PortalModuleBase)e).ModuleContext;
            }
            return GetModuleInstance(e.Parent);
        }

        public DotNetNuke.Entities.Modules.ModuleInfo ModuleConfiguration
        {
            get { return ModuleContext.Configuration; }
        }

        #region base
        protected override void OnLoad(System.EventArgs e)
        {
            // This runs before base.OnLoad so that base load handlers format dates with the
            // Gregorian calendar.
            Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new GregorianCalendar();
            Thread.CurrentThread.CurrentUICulture.DateTimeFormat.Calendar = new GregorianCalendar();
            base.OnLoad(e);
        }
        #endregion
    }
}
