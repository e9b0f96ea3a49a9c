/*
 * Lets an editor choose the display template for a product detail module and mark it as the
 * portal's default product detail module, storing both as DotNetNuke module settings. LoadSettings
 * fills the template list and shows the stored values in the controls. UpdateSettings writes the
 * controls back, deleting a key instead of storing an empty value. The template is stored and
 * matched by item text, and the default flag is cleared from the portal's other product detail
 * modules before it is set here.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec
{
	/// <summary>
	/// Represents a module settings user control for a product detail module.
	/// </summary>
	public class SetSolmeTecProductDetail : ModuleSettingsBase
	{
		protected PlaceHolder MessagePlaceHolder;
		protected LabelControl OverrideDisplayTemplateLabelControl;
		protected DisplayTemplateDropDownListControl DisplayTemplateDropDownList;
		protected LabelControl DefaultControlLabelControl;
		protected CheckBox DefaultControlCheckBox;

		/// <summary>
		/// Loads module settings.
		/// </summary>
		public override void LoadSettings()
		{
			this.DisplayTemplateDropDownList.Populate("DesktopModules/SolmeTec/Templates/Storefront/ProductDetailDisplay", true, true, true);

			// A stored template name that no longer matches any item's text is ignored, so the
			// list keeps its initial selection.
			if (this.Settings[Global.ModuleSettingKeys.ProductDetailDisplayTemplate] != null && this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings[Global.ModuleSettingKeys.ProductDetailDisplayTemplate]) != null)
			{
				this.DisplayTemplateDropDownList.SelectedValue = this.DisplayTemplateDropDownList.Items.FindByText((string)this.Settings[Global.ModuleSettingKeys.ProductDetailDisplayTemplate]).Value;
			}

			// Only whether the key is present matters; its stored value is never read.
			if (this.Settings[Global.ModuleSettingKeys.DefaultControl] != null)
			{
				this.DefaultControlCheckBox.Checked = true;
			}
			else
			{
				this.DefaultControlCheckBox.Checked = false;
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

				// Index 0 counts as no override, so choosing it removes the key rather than saving
				// that item's text.
				if (this.DisplayTemplateDropDownList.SelectedIndex > 0)
				{
					controller.UpdateModuleSetting(this.ModuleId, Global.ModuleSettingKeys.ProductDetailDisplayTemplate, this.DisplayTemplateDropDownList.SelectedItem.Text);
				}
				else
				{
					controller.DeleteModuleSetting(this.ModuleId, Global.ModuleSettingKeys.ProductDetailDisplayTemplate);
				}

				if (this.DefaultControlCheckBox.Checked)
				{
					// Clear the flag on every product detail module in this portal, this one
					// included, before setting it here; setting it first could let the loop delete
					// it again.
					var modules = controller.GetModulesByDefinition(this.PortalId, Global.ModuleDefinitionNames.ProductDetail).Cast<ModuleInfo>();

					foreach (ModuleInfo m in modules)
					{
						if (m.ModuleSettings[Global.ModuleSettingKeys.DefaultControl] != null)
						{
							controller.DeleteModuleSetting(m.ModuleID, Global.ModuleSettingKeys.DefaultControl);
						}
					}

					controller.UpdateModuleSetting(this.ModuleId, Global.ModuleSettingKeys.DefaultControl, true.ToString());
				}
				else
				{
					controller.DeleteModuleSetting(this.ModuleId, Global.ModuleSettingKeys.DefaultControl);
				}
			}
			catch (Exception ex)
			{
				// A failure is shown as a red message instead of propagating, and settings written
				// before it are not undone.
				this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
			}
		}
	}
}
