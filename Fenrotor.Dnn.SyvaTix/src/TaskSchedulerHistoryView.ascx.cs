/*
 * Shows the scheduler history for one schedule whose ID comes from the query string, and lets
 * users with edit rights purge that history. Page_Load builds the permission object that the
 * PreRender and delete click handlers later read, so both rely on Load having run first.
 * GetScheduleHistoryModels fetches the history items from the scheduling provider and maps each
 * one into a ScheduleHistoryModel for display.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules.Settings;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

using Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler;
using Fenrotor.Dnn.SyvaTix.Models;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SyvaTix
{
    public class TaskSchedulerHistoryView : TaskSchedulerPortalModuleBase
    {
        #region [ Properties ]

        /// <summary>
        /// Null when the query-string value is missing or empty; a value that is present but not
        /// numeric makes int.Parse throw instead of yielding null.
        /// </summary>
        public int? ScheduleID
        {
            get
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString[Global.QueryStringKeys.ScheduleID]))
                    return int.Parse(HttpContext.Current.Request.QueryString[Global.QueryStringKeys.ScheduleID]);

                return null;
            }
        }

        #endregion

        #region [ Fields ]

        private Business.Fenrotor.Fenrotor.TaskScheduler.ModuleSecurity moduleSecurity;

        protected PlaceHolder MessagePlaceHolder;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;
        protected LinkButton DeleteAllLinkButton;
        protected GridView TaskHistoryGridView;
        protected ObjectDataSource TaskHistoryObjectDataSource;

        #endregion

        #region [ Event Methods ]

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Localizes the grid's columns from this control's resource file on every load.
            Localization.LocalizeGridView(ref TaskHistoryGridView, LocalResourceFile);

            // Rebuilt on every request from the module's configuration; the PreRender and click
            // handlers read it, and Load runs before both in the page lifecycle.
            this.moduleSecurity = new Business.Fenrotor.Fenrotor.TaskScheduler.ModuleSecurity(this.ModuleConfiguration);
        }

        /// <summary>
        /// Handles the PreRender event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!this.moduleSecurity.CanEditTask)
            {
                // Hiding the button only affects rendering; the click handler checks the
                // permission itself.
                this.DeleteAllLinkButton.Visible = false;
            }
        }

        protected void DeleteAllLinkButton_Click(object sender, EventArgs e)
        {
            // Repeats the permission check so that a posted click from a user without edit rights
            // does nothing, even though the button is hidden for them.
            if (!this.moduleSecurity.CanEditTask)
            {
                return;
            }

            try
            {
                // Purges the scheduler history; the grid is then rebound so it shows the purged
                // data in this same response.
                SchedulingController.PurgeScheduleHistory();
                this.TaskHistoryGridView.DataBind();
            }
            catch (Exception exc)
            {
                // A failure is shown to the user as a red module message instead of propagating,
                // so the page still renders.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }
        #endregion

        #region [ Public Methods ]

        public List<ScheduleHistoryModel> GetScheduleHistoryModels()
        {
            var result = new List<ScheduleHistoryModel>();
            
            // Without a schedule ID in the query string, no provider call is made and an empty
            // list is returned.
            if (this.ScheduleID.HasValue)
            {
                var schedulehistoryItemCollection = SchedulingProvider.Instance().GetScheduleHistory(this.ScheduleID.Value);
                foreach(ScheduleHistoryItem item in schedulehistoryItemCollection)
                {
                    var model = new ScheduleHistoryModel();
                    model.MapScheduleHistoryModel(item);
                    result.Add(model);
                }
            }

            return result;
        }

        #endregion
    }
}
