/*
 * Edits the settings of a product showcase module: display template, showcase mode, optional
 * product or category ID lists, item limits, display effect, scroll direction and durations, frame
 * wrapping, width and height. LoadSettings copies each stored value into its control and then
 * shows at most one of the two custom-ID panels according to the restored mode.
 * ShowcaseModeDropDownList_SelectedIndexChanged repeats that panel rule when the mode changes.
 * UpdateSettings writes each control back under its key, or deletes the key when the control holds
 * no choice, so an absent key and an empty control mean the same thing across a save and reload.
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
    public partial class SetSolmeTecProductShowcase : global::DotNetNuke.Entities.Modules.ModuleSettingsBase
    {
        #region Methods

        /// <summary>
        /// Each value is copied only when its key is present, so a missing key leaves the control
        /// as it was. The display template is the one setting looked up by item text rather than by
        /// value.
        /// </summary>
        public override void LoadSettings()
        {
            // populate drop down lists
            DisplayTemplateDropDownList.Populate(DisplayTemplateType.ProductShowcase, true, true, true);

            // restore setting values
            if ((Settings[ModuleSettingKeys.ProductShowcaseDisplayTemplate] != null) &&
                (DisplayTemplateDropDownList.Items.FindByText((string) Settings[ModuleSettingKeys.ProductShowcaseDisplayTemplate]) != null))
            {
                // Selects by the stored item text, matching how UpdateSettings saves the template.
                DisplayTemplateDropDownList.SelectedValue = DisplayTemplateDropDownList.Items.FindByText((string)Settings[ModuleSettingKeys.ProductShowcaseDisplayTemplate]).Value;
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseShowcaseMode] != null)
            {
                // The mode is stored as the item value and must be restored before the panel
                // visibility below is computed from it.
                ShowcaseModeDropDownList.SelectedValue = (string)Settings[ModuleSettingKeys.ProductShowcaseShowcaseMode];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseMaxItems] != null)
            {
                MaxItemsTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseMaxItems];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseVisibleMaxItems] != null)
            {
                VisibleMaxItemsTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseVisibleMaxItems];
            }

            // Both panels start hidden so at most one ends up visible: mode 5 shows the custom
            // product list, mode 6 the custom category list, and any other mode shows neither.
            CustomProductPanel.Visible = false;
            CustomCategoryPanel.Visible = false;
            // The empty check keeps int.Parse away from an empty selected value.
            if (ShowcaseModeDropDownList.SelectedValue != "")
            {
                if (int.Parse(ShowcaseModeDropDownList.SelectedValue) == 5)
                {
                    CustomProductPanel.Visible = true;
                }
                else if (int.Parse(ShowcaseModeDropDownList.SelectedValue) == 6)
                {
                    CustomCategoryPanel.Visible = true;
                }
            }
            // The ID lists are restored even when their panel stays hidden, so switching mode
            // later shows the saved list.
            if (Settings[ModuleSettingKeys.ProductShowcaseCustomCategoryIDList] != null)
            {
                CustomCategoryIDListTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseCustomCategoryIDList];
            }
            if (Settings[ModuleSettingKeys.ProductShowcaseCustomProductIDList] != null)
            {
                CustomProductIDListTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseCustomProductIDList];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseDisplayEffect] != null)
            {
                DisplayEffectDropDownList.SelectedValue = (string)Settings[ModuleSettingKeys.ProductShowcaseDisplayEffect];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseScrollDirection] != null)
            {
                ScrollDirectionDropDownList.SelectedValue = (string)Settings[ModuleSettingKeys.ProductShowcaseScrollDirection];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseScrollDuration] != null)
            {
                ScrollDurationTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseScrollDuration];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseFrameDuration] != null)
            {
                FrameDurationTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseFrameDuration];
            }

            if (Settings[ModuleSettingKeys.ProductShowcaseWrapFrames] != null)
            {
                WrapFramesDropDownList.SelectedValue = (string)Settings[ModuleSettingKeys.ProductShowcaseWrapFrames];
            }

            // Width and height are read without a null check; a missing key casts to null, which
            // leaves the text box reading as empty.
            WidthTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseWidth];
            HeightTextBox.Text = (string)Settings[ModuleSettingKeys.ProductShowcaseHeight];
        }

        /// <summary>
        /// Each setting is handled on its own: a dropdown at index 0 or an empty text box deletes
        /// its key, anything else overwrites it. The writes run in order inside one try block, so a
        /// failure skips the remaining writes while those already made stay stored.
        /// </summary>
        public override void UpdateSettings()
        {
            try
            {
                var moduleController = new global::DotNetNuke.Entities.Modules.ModuleController();

                if (DisplayTemplateDropDownList.SelectedIndex > 0)
                {
                    // Saved by item text, which LoadSettings later matches with FindByText.
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseDisplayTemplate, DisplayTemplateDropDownList.SelectedItem.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseDisplayTemplate);
                }

                if (ShowcaseModeDropDownList.SelectedIndex > 0)
                {
                    // Saved as the selected value so LoadSettings can assign it straight back to
                    // SelectedValue and the panel rule can parse it as a number.
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseShowcaseMode, ShowcaseModeDropDownList.SelectedValue.ToString());
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseShowcaseMode);
                }

                // The ID lists are saved whenever non-empty, whatever mode is selected, so a list
                // entered under mode 5 or 6 stays stored after switching to another mode.
                if (CustomCategoryIDListTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseCustomCategoryIDList, CustomCategoryIDListTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseCustomCategoryIDList);
                }

                if (CustomProductIDListTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseCustomProductIDList, CustomProductIDListTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseCustomProductIDList);
                }

                // Text boxes are stored as typed strings with no number conversion here.
                if (MaxItemsTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseMaxItems, MaxItemsTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseMaxItems);
                }

                if (VisibleMaxItemsTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseVisibleMaxItems, VisibleMaxItemsTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseVisibleMaxItems);
                }

                // Display effect, scroll direction and wrap frames are stored by selected value,
                // with index 0 meaning no choice.
                if (DisplayEffectDropDownList.SelectedIndex > 0)
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseDisplayEffect, DisplayEffectDropDownList.SelectedValue);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseDisplayEffect);    
                }

                if (ScrollDirectionDropDownList.SelectedIndex > 0)
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseScrollDirection, ScrollDirectionDropDownList.SelectedValue);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseScrollDirection);
                }

                if (ScrollDurationTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseScrollDuration, ScrollDurationTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseScrollDuration);
                }

                if (FrameDurationTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseFrameDuration, FrameDurationTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseFrameDuration);
                }

                if (WrapFramesDropDownList.SelectedIndex > 0)
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseWrapFrames, WrapFramesDropDownList.SelectedValue);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseWrapFrames);
                }

                // An empty width or height deletes the key, which LoadSettings turns back into an
                // empty box.
                if (WidthTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseWidth, WidthTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseWidth);
                }

                if (HeightTextBox.Text != "")
                {
                    moduleController.UpdateModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseHeight, HeightTextBox.Text);
                }
                else
                {
                    moduleController.DeleteModuleSetting(ModuleId, ModuleSettingKeys.ProductShowcaseHeight);
                }
            }
            catch (Exception ex)
            {
                // Any error in the writes above is shown as a red module message and is not
                // rethrown.
                MessagePlaceHolder.Controls.Add(global::DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Recomputes panel visibility with the same rule as LoadSettings; for example, selecting
        /// value "6" hides the product panel and shows the category panel.
        /// </summary>
        protected void ShowcaseModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            CustomProductPanel.Visible = false;
            CustomCategoryPanel.Visible = false;
            if (ShowcaseModeDropDownList.SelectedValue != "")
            {
                if (int.Parse(ShowcaseModeDropDownList.SelectedValue) == 5)
                {
                    CustomProductPanel.Visible = true;
                }
                else if (int.Parse(ShowcaseModeDropDownList.SelectedValue) == 6)
                {
                    CustomCategoryPanel.Visible = true;
                }
            }
        }
        
        #endregion
    }
}
