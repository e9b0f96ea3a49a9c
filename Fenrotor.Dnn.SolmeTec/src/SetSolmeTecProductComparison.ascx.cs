/*
 * Settings form for a DotNetNuke product comparison module. LoadSettings fills the
 * display-template dropdown and restores the stored template and default flag into the form.
 * UpdateSettings writes them back through ModuleController. The template is saved by its display
 * text, not its value. Marking this module as default first removes the default flag from the
 * other modules of the same definition in the portal. Errors while saving are shown as a red
 * module message instead of being thrown.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
	public class SetSolmeTecProductComparison : ModuleSettingsBase
	{
		protected PlaceHolder MessagePlaceHolder;
		protected LabelControl OverrideDisplayTemplateLabelControl;
		protected DisplayTemplateDropDownListControl DisplayTemplateDropDownList;
		protected LabelControl DefaultControlLabelControl;
		protected CheckBox DefaultControlCheckBox;

		public override void LoadSettings()
		{
			DisplayTemplateDropDownList.Populate(Global.FilePaths.ModuleFolder + "Templates/Storefront/ProductComparisonDisplay", true, true, true);

			// The stored name is matched against item text; if it is no longer in the list, the
			// dropdown keeps its initial selection.
			if (Settings[Global.ModuleSettingKeys.ProductComparisonDisplayTemplate] != null && DisplayTemplateDropDownList.Items.FindByText((string)Settings[Global.ModuleSettingKeys.ProductComparisonDisplayTemplate]) != null)
			{
				DisplayTemplateDropDownList.SelectedValue = DisplayTemplateDropDownList.Items.FindByText((string)Settings[Global.ModuleSettingKeys.ProductComparisonDisplayTemplate]).Value;
			}

			// Only the presence of the key matters; its stored value is never read.
			if (Settings[Global.ModuleSettingKeys.DefaultControl] != null)
			{
				DefaultControlCheckBox.Checked = true;
			}
			else
			{
				DefaultControlCheckBox.Checked = false;
			}
		}

		public override void UpdateSettings()
		{
			try
			{
				var moduleController = new ModuleController();

				// Index 0 counts as no choice, so selecting it deletes the setting.
				if (DisplayTemplateDropDownList.SelectedIndex > 0)
				{
					moduleController.UpdateModuleSetting(ModuleId, Global.ModuleSettingKeys.ProductComparisonDisplayTemplate, DisplayTemplateDropDownList.SelectedItem.Text);
				}
				else
				{
					moduleController.DeleteModuleSetting(ModuleId, Global.ModuleSettingKeys.ProductComparisonDisplayTemplate);
				}

				if (DefaultControlCheckBox.Checked)
				{
					// This loop also clears this module's own flag before it is set again below.
					var modSettings = moduleController.GetModulesByDefinition(PortalId, Global.ModuleDefinitionNames.ProductComparison).Cast<ModuleInfo>();
					foreach (var mod in modSettings)
					{
						if (mod.ModuleSettings[Global.ModuleSettingKeys.DefaultControl] != null)
						{
							moduleController.DeleteModuleSetting(mod.ModuleID, Global.ModuleSettingKeys.DefaultControl);
						}
					}

					moduleController.UpdateModuleSetting(ModuleId, Global.ModuleSettingKeys.DefaultControl, "true");
				}
				else
				{
					moduleController.DeleteModuleSetting(ModuleId, Global.ModuleSettingKeys.DefaultControl);
				}
			}
			catch (Exception ex)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
			}
		}
	}
}
