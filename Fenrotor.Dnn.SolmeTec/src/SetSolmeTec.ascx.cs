/*
 * Lets a DotNetNuke module's settings page show and save one operation-mode choice: LoadSettings
 * preselects the saved value, and UpdateSettings writes the list's selection back under the same
 * key.
 */
using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Security;
using DotNetNuke.UI.Utilities;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec
{
	public class SetSolmeTec : ModuleSettingsBase
	{
		protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		protected DotNetNuke.UI.UserControls.LabelControl OperationModeLabelControl;
		protected System.Web.UI.WebControls.RadioButtonList OperationModeRadioButtonList;

		public override void LoadSettings()
		{
			try
			{
				// Only on the first request, so a postback keeps the user's pending choice.
				if (Page.IsPostBack == false)
				{
					if (Settings[Global.ModuleSettingKeys.OperationMode] != null)
					{
						OperationModeRadioButtonList.SelectedValue = (string)Settings[Global.ModuleSettingKeys.OperationMode];
					}
					else
					{
						// With no saved setting, the value "1" is preselected.
						OperationModeRadioButtonList.SelectedValue = (1).ToString();
					}
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
		
		public override void UpdateSettings()
		{
			try
			{
				var moduleController = new ModuleController();
				// Saves the selected string for this module only, under the key LoadSettings
				// reads.
				moduleController.UpdateModuleSetting(ModuleId, Global.ModuleSettingKeys.OperationMode, OperationModeRadioButtonList.SelectedValue);
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
	}
}
