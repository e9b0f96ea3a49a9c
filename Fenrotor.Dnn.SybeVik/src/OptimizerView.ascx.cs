/*
 * Settings screen for a portal's view-state and page-trace options. On the first request,
 * Page_Load reads the portal's Configuration through ConfigurationController and fills the
 * controls from it. On save, the click handler reads the same record again, copies the control
 * values into it, writes it back, drops the cached copy, and sets the named schedule's interval to
 * the storage duration. The tab filter is kept as one string: the first character is the mode,
 * followed by each chosen tab ID ending in '|'. A change of storage type triggers a redirect that
 * reloads the page.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Business.Fenrotor.SybeVik;

namespace Fenrotor.Dnn.SybeVik
{
    public partial class OptimizerView : OptimizerPortalModuleBase, IActionable
    {
        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The styles and scripts are registered on every request, postbacks included. The two
            // culture-specific script paths are built from PortalSettings.CultureCode, so "de-DE"
            // gives a file name ending "datepicker.de-DE.js".
            ClientResourceManager.RegisterStyleSheet(Page, "~/Providers/html5.css");
            ClientResourceManager.RegisterStyleSheet(Page, "~/Providers/RichTextEditorProviders/Fenrotor/FenrotorRichTextEditor/module.css");
            ClientResourceManager.RegisterScript(Page, "~/Providers/RichTextEditorProviders/Fenrotor/FenrotorRichTextEditor/js/bootstrap-formhelpers-datepicker.js");
            ClientResourceManager.RegisterScript(Page, "~/DesktopModules/Admin/Portal/js/lang/" + PortalSettings.CultureCode + ".js");
            ClientResourceManager.RegisterScript(Page, "~/Providers/RichTextEditorProviders/Fenrotor/FenrotorRichTextEditor/js/bootstrap-formhelpers-datepicker." + PortalSettings.CultureCode + ".js");
            // Stored values are loaded only on the first GET, so values the user posted back are
            // not overwritten by the stored ones.
            if (!IsPostBack)
            {
                ConfigurationController configurationController = new ConfigurationController();
                Configuration configuration = configurationController.GetConfigurationByPortal(PortalId);

                ViewStateActiveCheckBox.Checked = configuration.ViewStateActive;
                // The stored int must match one of the drop-down's item values, otherwise setting
                // SelectedValue throws ArgumentOutOfRangeException.
                ViewStateStorageTypeDropDownList.SelectedValue = configuration.ViewStateStorageType.ToString();
                ViewStateStorageDurationTextBox.Text = configuration.ViewStateStorageDuration.ToString();
                ViewStateCompressionActiveCheckBox.Checked = configuration.ViewStateCompressionActive;
                ViewStateMinSizeTextBox.Text = configuration.ViewStateMinSize.ToString();
                ViewStateMaxSizeTextBox.Text = configuration.ViewStateMaxSize.ToString();
                // "HH:mm" is a 24-hour format, so 2:30 PM shows as "14:30". A null time leaves the
                // box empty.
                ViewStateStartTimeTextBox.Text = configuration.ViewStateStartTime.HasValue ? configuration.ViewStateStartTime.Value.ToString("HH:mm") : "";
                ViewStateStopTimeTextBox.Text = configuration.ViewStateStopTime.HasValue ? configuration.ViewStateStopTime.Value.ToString("HH:mm") : "";
                // "-" is the mode used when no filter is stored; it must exist as an item in the
                // radio list.
                string tabMode = "-";
                System.Collections.Generic.List<string> tabIds = new System.Collections.Generic.List<string>();
                if (!string.IsNullOrEmpty(configuration.ViewStateTabFilter))
                {
                    // Worked example: "-12|15|" gives mode "-" and Substring(1) "12|15|". Split
                    // then yields "12", "15" and a trailing empty entry, which matches no tab ID.
                    tabMode = configuration.ViewStateTabFilter.Substring(0, 1);
                    if (configuration.ViewStateTabFilter.Length > 1)
                    {
                        foreach (string id in configuration.ViewStateTabFilter.Substring(1).Split('|'))
                        {
                            tabIds.Add(id);
                        }
                    }
                }
                ViewStateTabFilterRadioButtonList.SelectedValue = tabMode;
                // Tab paths are shown with "//" replaced by ">", so "//Home//About" becomes
                // ">Home>About". The item value is the TabID string, the same form stored in the
                // filter.
                foreach (TabInfo tabInfo in TabController.GetPortalTabs(PortalId, Null.NullInteger, false, true, false, false))
                {
                    ListItem listItem = new ListItem(tabInfo.TabPath.Replace(@"//", ">"), tabInfo.TabID.ToString());
                    if (tabIds.Contains(tabInfo.TabID.ToString())) listItem.Selected = true;
                    ViewStateTabFilterCheckBoxList.Items.Add(listItem);
                }
                ViewStateUrlFilterTextBox.Text = configuration.ViewStateUrlFilter;
                PageTraceActiveCheckBox.Checked = configuration.PageTraceActive;
            }
        }

        /// <summary>
        /// Handles the Click event of the SaveLinkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            // The validators on the page (required and range checks on the text boxes) must pass
            // before any value is parsed.
            if (Page.IsValid)
            {
                ConfigurationController configurationController = new ConfigurationController();
                Configuration configuration = configurationController.GetConfigurationByPortal(PortalId);
                // This is computed before the record is overwritten, so it compares the stored
                // storage type with the newly chosen one.
                bool changeStorageType = !(configuration.ViewStateStorageType == int.Parse(ViewStateStorageTypeDropDownList.SelectedValue));
                configuration.ViewStateActive = ViewStateActiveCheckBox.Checked;
                configuration.ViewStateStorageType = int.Parse(ViewStateStorageTypeDropDownList.SelectedValue);
                configuration.ViewStateStorageDuration = int.Parse(ViewStateStorageDurationTextBox.Text);
                configuration.ViewStateCompressionActive = ViewStateCompressionActiveCheckBox.Checked;
                // An empty min or max box is saved as null rather than parsed.
                configuration.ViewStateMinSize = !string.IsNullOrEmpty(ViewStateMinSizeTextBox.Text) ? int.Parse(ViewStateMinSizeTextBox.Text) : (int?)null;
                configuration.ViewStateMaxSize = !string.IsNullOrEmpty(ViewStateMaxSizeTextBox.Text) ? int.Parse(ViewStateMaxSizeTextBox.Text) : (int?)null;
                DateTime parsedTime;
                // If either time box is filled but unparseable, the handler returns without saving
                // anything at all.
                if ((!string.IsNullOrEmpty(ViewStateStartTimeTextBox.Text) && !DateTime.TryParse(ViewStateStartTimeTextBox.Text, out parsedTime))
                    || (!string.IsNullOrEmpty(ViewStateStopTimeTextBox.Text) && !DateTime.TryParse(ViewStateStopTimeTextBox.Text, out parsedTime)))
                {
                    return;
                }
                // Parsing a time-only string such as "14:30" yields today's date with that time of
                // day.
                configuration.ViewStateStartTime = !string.IsNullOrEmpty(ViewStateStartTimeTextBox.Text) ? DateTime.Parse(ViewStateStartTimeTextBox.Text) : (DateTime?)null;
                configuration.ViewStateStopTime = !string.IsNullOrEmpty(ViewStateStopTimeTextBox.Text) ? DateTime.Parse(ViewStateStopTimeTextBox.Text) : (DateTime?)null;
                // This rebuilds the format Page_Load reads: mode "-" with tabs 12 and 15 ticked
                // gives "-12|15|". With nothing ticked it is just the mode character.
                string tabFilter = ViewStateTabFilterRadioButtonList.SelectedValue;
                foreach (ListItem listItem in ViewStateTabFilterCheckBoxList.Items)
                {
                    if (listItem.Selected) tabFilter += listItem.Value + "|";
                }
                configuration.ViewStateTabFilter = tabFilter;
                configuration.ViewStateUrlFilter = ViewStateUrlFilterTextBox.Text;
                configuration.PageTraceActive = PageTraceActiveCheckBox.Checked;

                configurationController.Update(configuration);

                // The cache is removed after the update, so the next GetConfigurationByPortal call
                // loads the saved values instead of a stale copy.
                configurationController.RemoveCachedConfigurationByPortal(PortalId);

                // The schedule is found by its friendly name. If it is not registered, only the
                // configuration is saved.
                ScheduleItem scheduleItem = SchedulingProvider.Instance().GetSchedule("ViewStateOptimizerScheduleItem", "");
                if (scheduleItem != null)
                {
                    scheduleItem.TimeLapse = configuration.ViewStateStorageDuration;
                    // "mi" is minutes, so a duration of 30 makes the schedule run every 30
                    // minutes.
                    scheduleItem.TimeLapseMeasurement = "mi";
                    SchedulingProvider.Instance().UpdateSchedule(scheduleItem);
                }

                if ((changeStorageType))
                {
                    // Passing false keeps the current response running instead of aborting the
                    // thread. The browser then makes a new GET, so Page_Load refills the controls.
                    Response.Redirect(Globals.NavigateURL(), false);
                }
            }
        }

        #region Optional Interfaces

        /// <summary>
        /// Gets the module actions.
        /// </summary>
        /// <value>
        /// The module actions.
        /// </value>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                // A new empty collection is returned each time, so the module adds no entries to
                // the action menu.
                return new ModuleActionCollection();
            }
        }

        #endregion
    }
}
