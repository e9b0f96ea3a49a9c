/*
 * Gives module controls a module context even when the framework's own context is missing or has
 * no configuration, by walking up the control tree to the nearest PortalModuleBase ancestor that
 * has a configured one. ModuleConfiguration reads through that resolved context. OnLoad sets a
 * Gregorian calendar on the request thread's cultures before the base load runs, so derived
 * controls' Load handlers format dates with it.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Modules;
using DotNetNuke.Web.Client.ClientResourceManagement;

namespace Fenrotor.Dnn.SybeVik
{
    public class OptimizerPortalModuleBase : PortalModuleBase
    {
        /// <summary>
        /// Declared with new, so it only takes effect when the control is accessed through this
        /// type or a subclass; code holding a PortalModuleBase reference still gets the base
        /// context.
        /// </summary>
        public new ModuleInstanceContext ModuleContext
        {
            get
            {
                if (base.ModuleContext != null && base.ModuleContext.Configuration != null)
                {
                    return base.ModuleContext;
                }
                else
                {
                    // The search starts at this control itself, which already failed the check
                    // above, so in practice the first real step is to its Parent.
                    return FindTopLevelContext(this);
                }
            }
        }

        /// <summary>
        /// Finds the top level context.
        /// </summary>
        /// <param name="control">The control.</param>
        private ModuleInstanceContext FindTopLevelContext(Control control)
        {
            if (control == null)
            {
                // Reaching the top of the tree with no configured ancestor gives null, which the
                // property then returns unchanged.
                return null;
            }
            if (control is PortalModuleBase)
            {
                if (((PortalModuleBase)control).ModuleContext == null || ((PortalModuleBase)control).ModuleContext.Configuration == null)
                {
                    return FindTopLevelContext(control.Parent);
                }
                else
                {
                    return ((PortalModuleBase)control).ModuleContext;
                }
            }
            else
            {
                return FindTopLevelContext(control.Parent);
            }
        }

        public ModuleInfo ModuleConfiguration
        {
            get
            {
                return ModuleContext.Configuration;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new GregorianCalendar();
            Thread.CurrentThread.CurrentUICulture.DateTimeFormat.Calendar = new GregorianCalendar();

            // The calendar is set before base.OnLoad so that Load handlers such as a derived
            // Page_Load already see it.
            base.OnLoad(e);
        }
    }
}
