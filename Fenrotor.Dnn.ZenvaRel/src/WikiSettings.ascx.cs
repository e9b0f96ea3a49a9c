/*
 * Edits the module's settings. LoadSettings copies the module's stored Configuration into the form
 * on the first request, and UpdateSettings reads that Configuration again, overwrites each edited
 * field from the form and saves it through ConfigurationController. The welcome guide goes through
 * ContentLocale in both directions. The reindex button deletes the module's search index folder
 * and clears the MachineController cache for the module. Exceptions in all three are passed to the
 * DNN module load exception handler instead of being thrown further.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Common;
using System.IO;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class WikiSettings : DotNetNuke.Entities.Modules.ModuleSettingsBase
    {
        /// <summary>
        /// Created once per instance in the constructor and shared by loading and updating.
        /// </summary>
        ConfigurationController configurationController;

        public WikiSettings()
        {
            configurationController = new ConfigurationController();
        }

        public override void LoadSettings()
        {
            try
            {
                if (!IsPostBack)
                {
                    Configuration configuration = configurationController.GetConfigurationByModule(ModuleId);
                    TopicNotificationActiveCheckBox.Checked = configuration.TopicNotificationActive;
                    WelcomeGuideTextEditor.RichText.Text = ContentLocale.GetValue(configuration.WelcomeGuide);
                    CommentActiveCheckBox.Checked = configuration.CommentActive;
                    CommentAnonymousActiveCheckBox.Checked = configuration.CommentAnonymousActive;
                    CommentModerationActiveCheckBox.Checked = configuration.CommentModerationActive;
                    CommentNotificationActiveCheckBox.Checked = configuration.CommentNotificationActive;
                    TopicVersionActiveCheckBox.Checked = configuration.TopicVersionActive;
                    // TopicVersionMaxItems is nullable, and a missing value turns into an empty
                    // string, so the box is left blank.
                    TopicVersionMaxItemsTextBox.Text = configuration.TopicVersionMaxItems.ToString();
                    MachineActiveCheckBox.Checked = configuration.MachineActive;
                    // Setting SelectedValue to a value that no item holds throws, and the catch
                    // below reports it.
                    MachineProviderDropDownList.SelectedValue = configuration.MachineProvider;
                    MachineProvidersOpenAIAPIKeyTextBox.Text = configuration.MachineProvidersOpenAIAPIKey;
                }

                // Also runs only on the first request; the license file is License.lic in the
                // physical folder of this control's path.
                if (!IsPostBack)
                {
                    this.LicenseSetControl.ActivationUrl = "https://activation.example/";
                    this.LicenseSetControl.PublicKey = "PUBLIC_KEY_PLACEHOLDER";
                    this.LicenseSetControl.LicenseFile = HttpContext.Current.Server.MapPath(this.ControlPath) + "License.lic";
                }
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Reloading the stored Configuration before writing keeps the values of any fields this
        /// form does not edit.
        /// </summary>
        public override void UpdateSettings()
        {
            try
            {
                Configuration configuration = configurationController.GetConfigurationByModule(ModuleId);
                configuration.TopicNotificationActive = TopicNotificationActiveCheckBox.Checked;
                // SetValue receives the stored value together with the edited text, and its result
                // replaces the stored value.
                configuration.WelcomeGuide = ContentLocale.SetValue(configuration.WelcomeGuide, WelcomeGuideTextEditor.RichText.Text);
                configuration.CommentActive = CommentActiveCheckBox.Checked;
                configuration.CommentAnonymousActive = CommentAnonymousActiveCheckBox.Checked;
                configuration.CommentModerationActive = CommentModerationActiveCheckBox.Checked;
                configuration.CommentNotificationActive = CommentNotificationActiveCheckBox.Checked;
                configuration.TopicVersionActive = TopicVersionActiveCheckBox.Checked;
                // An empty box stores null; text that is not a number makes int.Parse throw, so
                // Update is never reached and nothing is saved.
                configuration.TopicVersionMaxItems = !string.IsNullOrEmpty(TopicVersionMaxItemsTextBox.Text) ? int.Parse(TopicVersionMaxItemsTextBox.Text) : (int?)null;
                configuration.MachineActive = MachineActiveCheckBox.Checked;
                configuration.MachineProvider = MachineProviderDropDownList.SelectedValue;
                configuration.MachineProvidersOpenAIAPIKey = MachineProvidersOpenAIAPIKeyTextBox.Text;
                configurationController.Update(configuration);
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Deletes the folder recursively, including subfolders, only if it exists, then clears the
        /// MachineController cache for this module; an exception in the delete skips the cache
        /// clear.
        /// </summary>
        protected void ReindexLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Each module has its own index folder. For example, module 412 uses
                // App_Data\Fenrotor\SearchIndexes\412\ under the application root.
                string moduleSearchIndexDirectoryPath = HttpRuntime.AppDomainAppPath + "App_Data\\Fenrotor\\SearchIndexes\\" + this.ModuleId + "\\";

                if (Directory.Exists(moduleSearchIndexDirectoryPath))
                {
                    Directory.Delete(moduleSearchIndexDirectoryPath, true);
                }

                (new MachineController()).ClearCache(this.ModuleId);
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
    }
}
