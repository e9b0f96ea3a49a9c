/*
 * Edits and saves the per-module settings of the block module on the DNN settings page. On the
 * first request, LoadSettings copies the stored TokenReplace and VersionMax values into a check
 * box and a text box. UpdateSettings later writes their current values back as module settings.
 * Values travel as strings, so the boolean is written with ToString and read back with bool.Parse.
 * LoadSettings also gives the license control its activation address, its public key and the
 * physical path of a license file in the control's folder. A failure in either method goes to the
 * DNN module-load exception handler instead of being thrown.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using System;
using System.Web;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.DrameLor
{
    /// ----------------------------------------------------------------------------- 
    /// <summary> 
    /// Namespace: Fenrotor.Dnn.DrameLor, 
    /// Project: Fenrotor.Dnn.DrameLor, 
    /// Class: BlockSettings.cs 
    /// </summary> 
    /// ----------------------------------------------------------------------------- 
    /// <remarks> 
    /// The BlockSettings class is used to manage the 
    /// settings for the Block module. /// </remarks> 
    /// ----------------------------------------------------------------------------- 
    public class BlockSettings : ModuleSettingsBase
    {
        #region Protected Properties

        /// <summary>
        /// Gets the message placeholder.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;

        /// <summary>
        /// Gets the settings panel.
        /// </summary>
        protected Panel SettingsPanel;
        #endregion

        #region Base Method Implementations

        /// ----------------------------------------------------------------------------- 
        /// <summary> 
        /// LoadSettings loads the settings from the Databae and displays them 
        /// </summary> 
        /// ----------------------------------------------------------------------------- 
        public override void LoadSettings()
        {
            try
            {
                // Controls are filled only on the first request, so the values a user just entered
                // are not overwritten by stored ones on the postback that UpdateSettings then
                // reads.
                if (!IsPostBack)
                {
                    // check for existing settings and use those on this page
                    if (Settings["TokenReplace"] != null)
                    {
                        // UpdateSettings stores this value with bool.ToString, which gives "True"
                        // or "False", and bool.Parse accepts both. Any other stored text makes
                        // Parse throw, and the catch below reports it.
                        this.TokenReplaceCheckBox.Checked = bool.Parse((string)Settings["TokenReplace"]);
                    }
                    if (Settings["VersionMax"] != null)
                    {
                        // A missing key leaves the control at whatever its markup sets.
                        this.VersionMaxTextBox.Text = (string)Settings["VersionMax"];
                    }
                    this.LicenseSetControl.ActivationUrl = "https://licensing.example/activate.aspx?sku={0}";
                    this.LicenseSetControl.PublicKey = "<RSAKeyValue><Modulus>YOUR_LICENSE_PUBLIC_KEY_MODULUS</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    // The license file block.lic is looked for in the physical folder that the
                    // control's path maps to on the server.
                    this.LicenseSetControl.LicenseFile = HttpContext.Current.Server.MapPath(this.ControlPath) + "block.lic";
                }
            }
            catch (Exception exc)
            //Module failed to load 
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// ----------------------------------------------------------------------------- 
        /// <summary> 
        /// UpdateSettings saves the modified settings to the Database 
        /// </summary> 
        /// ----------------------------------------------------------------------------- 
        public override void UpdateSettings()
        {
            try
            {
                var modules = new ModuleController();

                // Each call writes one setting for this module instance, keyed by ModuleId. The
                // check box state is stored as "True" or "False", the form LoadSettings parses.
                modules.UpdateModuleSetting(this.ModuleId, "TokenReplace", this.TokenReplaceCheckBox.Checked.ToString());
                modules.UpdateModuleSetting(this.ModuleId, "VersionMax", this.VersionMaxTextBox.Text);
            }
            catch (Exception exc)
            {
                //Module failed to load 
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// These fields are bound by the page framework to controls with the same IDs in the
        /// settings markup. The two validators check the VersionMax text box.
        /// </summary>
        protected System.Web.UI.UserControl TokenReplaceLabelControl;
        protected System.Web.UI.WebControls.CheckBox TokenReplaceCheckBox;
        protected System.Web.UI.UserControl VersionMaxLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator VersionMaxRequiredFieldValidator;
        protected System.Web.UI.WebControls.RangeValidator VersionMaxRangeValidator;
        protected System.Web.UI.WebControls.TextBox VersionMaxTextBox;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.LicenseSetControl LicenseSetControl;

        #endregion

    }
}
