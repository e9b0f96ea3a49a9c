/*
 * Settings page of the cart summary module, which stores a display template choice. LoadSettings
 * fills the dropdown and preselects the stored template by matching its text. UpdateSettings saves
 * the selected item's text, or deletes the setting when the first item is selected.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec
{
    public class SetSolmeTecCartSummary : ModuleSettingsBase
    {
        protected PlaceHolder MessagePlaceHolder;
        protected LabelControl OverrideDisplayTemplateLabelControl;
        protected DisplayTemplateDropDownListControl DisplayTemplateDropDownList;

        public override void LoadSettings()
        {
            DisplayTemplateDropDownList.Populate(Global.FenrotorDisplayTemplateBaseDirectory, true, true, true);

            // The setting holds the item text, not its value, so the match is made on text. A
            // stored name no longer in the list leaves the default selection.
            if (Settings[Global.ModuleSettingKeys.CartSummaryDisplayTemplate] != null && DisplayTemplateDropDownList.Items.FindByText((string)Settings[Global.ModuleSettingKeys.CartSummaryDisplayTemplate]) != null)
            {
                DisplayTemplateDropDownList.SelectedValue = DisplayTemplateDropDownList.Items.FindByText((string)Settings[Global.ModuleSettingKeys.CartSummaryDisplayTemplate]).Value;
            }
        }
        
        public override void UpdateSettings()
        {
            try
            {
                var moduleController = new ModuleController();

                // Index 0, the first entry, counts as no choice and removes the stored setting
                // instead of saving its text.
                if (DisplayTemplateDropDownList.SelectedIndex > 0)
                {
                    moduleController.UpdateModuleSetting(ModuleId, Global.ModuleSettingKeys.CartSummaryDisplayTemplate, DisplayTemplateDropDownList.SelectedItem.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, Global.ModuleSettingKeys.CartSummaryDisplayTemplate);
                }
            }
            catch (Exception exc)
            {
                // Any failure is shown to the editor as a red module message instead of being
                // rethrown.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
    }
}
