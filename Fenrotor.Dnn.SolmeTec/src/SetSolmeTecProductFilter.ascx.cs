/*
 * Lets an editor choose the display template for a product filter module and saves the choice as a
 * DotNetNuke module setting. LoadSettings fills the template list from the product filter template
 * folder and selects the stored name. UpdateSettings saves the selected item's text, or deletes
 * the key when the first item is selected.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;
using System;
using System.Web.UI.WebControls;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec
{
	/// <summary>
	/// Represents a module settings user control for a product filter module.
	/// </summary>
	public class SetSolmeTecProductFilter : ModuleSettingsBase
	{
		protected PlaceHolder MessagePlaceHolder;
		protected LabelControl OverrideDisplayTemplateLabelControl;
		protected DisplayTemplateDropDownListControl DisplayTemplateDropDownList;

		/// <summary>
		/// Loads module settings.
		/// </summary>
		public override void LoadSettings()
		{
			this.DisplayTemplateDropDownList.Populate("DesktopModules/SolmeTec/Templates/Storefront/ProductFilterDisplay", true, true, true);

			// The stored value is an item's text, so it is matched by text and then selected by
			// value; a name with no matching item is ignored.
			if (this.Settings[Global.ModuleSettingKeys.ProductFilterDisplayTemplate] != null && this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings[Global.ModuleSettingKeys.ProductFilterDisplayTemplate]) != null)
			{
				this.DisplayTemplateDropDownList.SelectedValue = this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings[Global.ModuleSettingKeys.ProductFilterDisplayTemplate]).Value;
			}
		}

		/// <summary>
		/// Updates module settings.
		/// </summary>
		public override void UpdateSettings()
		{
			try
			{
				ModuleController controller = new ModuleController();

				// Index 0 means no override, so the key is deleted rather than storing that item's
				// text.
				if (this.DisplayTemplateDropDownList.SelectedIndex > 0)
				{
					controller.UpdateModuleSetting(this.ModuleId, Global.ModuleSettingKeys.ProductFilterDisplayTemplate, this.DisplayTemplateDropDownList.SelectedItem.Text);
				}
				else
				{
					controller.DeleteModuleSetting(this.ModuleId, Global.ModuleSettingKeys.ProductFilterDisplayTemplate);
				}
			}
			catch (Exception ex)
			{
				// Errors are shown to the editor as a red module message instead of being thrown.
				this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			}
		}
	}
}
