/*
 * Loads a confirmation-display user control, chosen by the configured template name, into a
 * placeholder when the page initializes. A copy in a folder for the current portal is preferred,
 * with a shared folder as the fallback. Any loading error goes to the DNN module-load exception
 * handler, with the template name in its message. The module offers no actions.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    using System;
    using System.IO;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Services.Exceptions;    
	
    public class ViewSolmeTecConfirmation : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
    {
        protected System.Web.UI.WebControls.PlaceHolder DynamicControlPlaceHolder;
		
        /// <summary>
        /// Runs in Init so that the dynamic control is in the tree before view state and postback
        /// events are processed.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Declared outside the try so that the catch message can name the template; it stays
            // empty if reading the configuration throws.
            string confirmationTemplate = string.Empty;

            try
            {
                confirmationTemplate = Configuration.ConfirmationDisplayTemplate;
                // For portal 0 and template "Basic" this first tries
                // UserControls/0/ConfirmationDisplay_Basic.ascx under the control path.
                string confirmationControl = this.ControlPath + "UserControls/" + PortalId.ToString() + "/ConfirmationDisplay_" + confirmationTemplate + ".ascx";

                if(!File.Exists(MapPath(confirmationControl)))
                {
                    // The fallback path is not checked for existence; if it is missing,
                    // LoadControl throws and the catch block reports it.
                    confirmationControl = ControlPath + "UserControls/ConfirmationDisplay_" + confirmationTemplate + ".ascx";
                }

                DynamicControlPlaceHolder.Controls.Add(this.LoadControl(confirmationControl));
            }
            catch(Exception ex)
            {
                Exceptions.ProcessModuleLoadException("There was an issue loading the confirmation control for the currently specified confirmation display template (" + confirmationTemplate + "\\ConfirmationDisplay.ascx).  Did you configure the Confirmation Display Control Template in SolmeTec > Settings to use the correct parent folder of your control (" + confirmationTemplate + ")?  Please refer to the video tutorial for more details at http://snowcovered.com/Support/Downloads/StoreFrontModule/StoreFrontModuleBasicInstallAndConfigurationVideo.aspx.\r\n\r\n" + ex.Message, this, ex);
            }
        }

        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection Actions = new ModuleActionCollection();
                return Actions;
            }
        }
    }
}
