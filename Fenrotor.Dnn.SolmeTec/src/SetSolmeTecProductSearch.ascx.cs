/*
 * Edits the single display-template setting of a product search module: LoadSettings fills the
 * template list and reselects the stored template, and UpdateSettings writes the chosen template
 * back or deletes its key. The template is stored by item text, not item value, so both methods
 * must keep matching on text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Telerik.Web.UI;
using Fenrotor.Globalization;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Dnn;
using Fenrotor.Text;
using Fenrotor.Web;
using ModuleSettingKeys = Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleSettingKeys;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class SetSolmeTecProductSearch : global::DotNetNuke.Entities.Modules.ModuleSettingsBase
    {
        #region Methods

        public override void LoadSettings()
        {
            // populate drop down lists
            DisplayTemplateDropDownList.Populate(DisplayTemplateType.ProductSearch, true, true, true);

            // restore setting values
            if ((Settings[ModuleSettingKeys.ProductSearchDisplayTemplate] != null) &&
                (DisplayTemplateDropDownList.Items.FindByText((string)Settings[ModuleSettingKeys.ProductSearchDisplayTemplate]) != null))
            {
                // The stored text is mapped to that item's Value because SelectedValue selects by
                // value; when no item has the text, the list keeps its initial selection.
                DisplayTemplateDropDownList.SelectedValue = DisplayTemplateDropDownList.Items.FindByText((string) Settings[ModuleSettingKeys.ProductSearchDisplayTemplate]).Value;
            }
        }

        public override void UpdateSettings()
        {
            try
            {
                var moduleController = new global::DotNetNuke.Entities.Modules.ModuleController();

                // Index 0 counts as no choice, so picking it removes the key instead of storing
                // that item's text.
                if (DisplayTemplateDropDownList.SelectedIndex > 0)
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductSearchDisplayTemplate, DisplayTemplateDropDownList.SelectedItem.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductSearchDisplayTemplate);
                }
            }
            catch (Exception ex)
            {
                // An error from the write is shown as a red module message and is not rethrown.
                MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        #endregion
    }
}
