/*
 * Edits one module's DisplayTemplate setting for the register display. LoadSettings fills the list
 * from the ManageRegisterDisplay folder and selects the stored setting when it matches an item.
 * UpdateSettings writes the chosen template's text, or deletes the setting when the first item is
 * chosen.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageRegisterSettings : ModuleSettingsBase
    {
        public override void LoadSettings()
        {
            this.DisplayTemplateDropDownList.Populate(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetTemplatesFolderPath() + "/ManageRegisterDisplay/", true, true, true);

            // Checks for null first, so a module that has no setting keeps the default selection.
            if (this.Settings["DisplayTemplate"] != null && this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings["DisplayTemplate"]) != null)
                this.DisplayTemplateDropDownList.SelectedValue = this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings["DisplayTemplate"]).Value;
        }

        public override void UpdateSettings()
        {
            try
            {
                var modules = new ModuleController();

                // Index 0 means no setting: choosing it deletes the setting rather than storing
                // the first item's text, and any later index stores its text.
                if (this.DisplayTemplateDropDownList.SelectedIndex > 0)
                    modules.UpdateModuleSetting(this.ModuleId, "DisplayTemplate", this.DisplayTemplateDropDownList.SelectedItem.Text);
                else
                    modules.DeleteModuleSetting(this.ModuleId, "DisplayTemplate");
            }
            catch (Exception exc)
            {
                // Errors are shown as a red module message instead of being rethrown.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }
    }
}
