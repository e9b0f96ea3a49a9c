/*
 * Loads and saves the impersonation module's settings: the tab to open after impersonating,
 * whether logins persist, and the tab to return to after restoring. Every value is stored as text.
 * PersistLogin is the string form of a bool, which both views read back with Boolean.Parse. The
 * license control is also pointed at the activation address, the public key and the AlviDex.LIC
 * file in this control's folder.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.AlviDex;

namespace Fenrotor.Dnn.ZenvaRel
{
	/// <summary>
	/// The ModuleSettings class manages Module Settings.  It overrides the LoadSettings
	/// and UpdateSettings methods of ModuleSettingsBase.
	/// </summary>
    public partial class ImpersonatorSettings : DotNetNuke.Entities.Modules.ModuleSettingsBase
    {

		#region Base Method Implementations

		/// <summary>
		/// LoadSettings loads the settings from the Database and displays them
		/// </summary>
        public override void LoadSettings()
        {
            try
            {
                // Fields are filled only on first load, so values posted by the editor are not
                // overwritten before UpdateSettings reads them.
                if (!Page.IsPostBack)
                {
					if (Settings[Global.ModuleSettingKeys.RedirectUrl] != null)
					{
						RedirectUrlUrlControl.Url = Convert.ToString(Settings[Global.ModuleSettingKeys.RedirectUrl]);
					}

                    if (Settings[Global.ModuleSettingKeys.PersistLogin] != null)
                    {
                        PersistLoginCheckBox.Checked = Boolean.Parse(Convert.ToString(Settings[Global.ModuleSettingKeys.PersistLogin]));
                    }

                    if (Settings[Global.ModuleSettingKeys.RestoreUrl] != null)
                    {
                        RestoreUrlUrlControl.Url = Convert.ToString(Settings[Global.ModuleSettingKeys.RestoreUrl]);
                    }
                }

				if (!Page.IsPostBack)
				{
					LicenseSetControl.ActivationUrl = Business.Fenrotor.AlviDex.Global.ActivationUrlPrefix;
					LicenseSetControl.PublicKey = Global.Tokens.PublicKey;
					LicenseSetControl.LicenseFile = HttpContext.Current.Server.MapPath(this.ControlPath) + "AlviDex.LIC";
				}
            }
            catch (Exception exc) //Module failed to load
            {
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
		
		/// <summary>
		/// UpdateSettings saves the modified settings to the Database
		/// </summary>
		public override void UpdateSettings()
		{
			try
			{
				var moduleController = new DotNetNuke.Entities.Modules.ModuleController();
				// UrlControl values are saved as they are. The views parse RedirectUrl and
				// RestoreUrl as tab ids, so a non-numeric value makes impersonation fail.
				moduleController.UpdateModuleSetting(ModuleId,Global.ModuleSettingKeys.RedirectUrl, RedirectUrlUrlControl.Url);
        
				// Saved as "True" or "False", which Boolean.Parse accepts when the settings are
				// read back.
				moduleController.UpdateModuleSetting(ModuleId,
                                                     Global.ModuleSettingKeys.PersistLogin,
                                                     PersistLoginCheckBox.Checked.ToString());

                moduleController.UpdateModuleSetting(ModuleId,
                                                     Global.ModuleSettingKeys.RestoreUrl,
                                                     RestoreUrlUrlControl.Url);
			}
			catch (Exception exc)
			{
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
		#endregion

    }
}
