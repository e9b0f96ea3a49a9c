/*
 * Code-behind for a DNN module control that lists scheduled tasks and edits one task at a time,
 * storing each task through TaskController and pairing it with a DNN scheduler item through
 * SchedulingController. The presence of a TaskID in the query string picks the view: no key shows
 * the paged, sortable grid, "0" shows an empty form for a new task, and any other number loads
 * that task. Saving writes the schedule first and then the task, so the task can keep the
 * schedule's ID, and deleting removes the schedule before the task. A license check in Page_Load
 * and the module permissions in Page_PreRender decide which buttons and panels stay visible.
 */
using Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.Client.ClientResourceManagement;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Dnn.SyvaTix.Models;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Fenrotor.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Global = Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler.Global;

namespace Fenrotor.Dnn.SyvaTix
{
	public class TaskSchedulerView : TaskSchedulerPortalModuleBase, IActionable
	{
		/// <summary>
		/// Built in Page_Load from the module configuration and read again in Page_PreRender and in
		/// grid row binding, so it must be set before either runs.
		/// </summary>
		private ModuleSecurity moduleSecurity;

		private TaskController taskController;

		/// <summary>
		/// Set on every request in Page_Load; an empty ApplicationLicenses list is treated as trial
		/// mode.
		/// </summary>
		private LicenseSet licenseSet;

		protected PlaceHolder PlaceHolder1;
		protected PlaceHolder MessagePlaceHolder;
		protected MultiView ContentMultiView;
		protected View ListView;
		protected HyperLink AddHyperLink;
		protected GridView TaskGridView;
		protected ObjectDataSource TaskObjectDataSource;
		protected Label TaskIDHiddenLabel;
		protected View DetailsView;
		protected Panel DetailsViewTabPanel;
		protected Label BreadcrumbLabel;
		protected Label TaskIDLabel;
		protected LinkButton RunNowLinkButton;
		protected LabelControl NameLabelControl;
		protected RequiredFieldValidator NameRequiredFieldValidator;
		protected TextBox NameTextBox;
		protected LabelControl DescriptionLabelControl;
		protected TextBox DescriptionTextBox;
		protected LabelControl EnabledLabelControl;
		protected CheckBox EnabledCheckBox;
		protected LabelControl ScheduleStartDateLabelControl;
		protected TextBox ScheduleStartDateTextBox;
		protected LabelControl TimeLapseLabelControl;
		protected RequiredFieldValidator TimeLapseRequiredFieldValidator;
		protected RangeValidator TimeLapsRangeValidator;
		protected TextBox TimeLapseTextBox;
		protected DropDownList TimeLapseMeasurementDropDownList;
		protected LabelControl CommandTypeLabelControl;
		protected DropDownList CommandTypeDropDownList;
		protected Panel CommandPanel;
		protected LabelControl CommandLabelControl;
		protected RequiredFieldValidator CommandRequiredFieldValidator;
		protected TextBox CommandTextBox;
		protected Panel CodePanel;
		protected LabelControl CodeLabelControl;
		protected TextBox CodeTextBox;
		protected Panel AssemblyPanel;
		protected LabelControl TypeFullNameLabelControl;
		protected RequiredFieldValidator TypeFullNameRequiredFieldValidator;
		protected TextBox TypeFullNameTextBox;
		protected LabelControl MethodNameLabelControl;
		protected RequiredFieldValidator MethodNameRequiredFieldValidator;
		protected TextBox MethodNameTextBox;
		protected LinkButton DeleteLinkButton;
		protected BackControl BackControl;
		protected LinkButton SaveLinkButton;

		public TaskSchedulerView()
		{
			this.taskController = new TaskController();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Localization.LocalizeGridView(ref this.TaskGridView, this.LocalResourceFile);
			ClientResourceManager.RegisterScript(this.Page, "~/Providers/HtmlEditorProviders/RadEditorProvider/ClientScript/BalloonPopup.js");
			ClientResourceManager.RegisterStyleSheet(this.Page, "~/DesktopModules/html/plugins/highlight/css/highlight-github.css"); 
			ClientResourceManager.RegisterStyleSheet(this.Page, "~/DesktopModules/html/css/simditor.css");
			ClientResourceManager.RegisterScript(this.Page, "~/DesktopModules/html/plugins/highlight/highlight.min.js");
			ClientResourceManager.RegisterScript(this.Page, string.Concat("~/DesktopModules/html/js/simditor-", base.PortalSettings.CultureCode, ".js"));
			ClientResourceManager.RegisterScript(this.Page, string.Concat("~/DesktopModules/html/plugins/syntaxhighlighter/scripts/shBrushCss", base.PortalSettings.CultureCode, ".js"));
			// Reads the license file under the module path and checks it against the public key;
			// the result is cast to LicenseSet, so a provider returning another type throws here.
			this.licenseSet = (LicenseSet)new DnnLicenseProvider().GetLicense(System.ComponentModel.LicenseManager.CurrentContext, base.GetType(), new LicenseControl(Global.Tokens.PublicKey, base.Server.MapPath(Global.FilePaths.LicenseFile)), true);
			if (this.licenseSet.ApplicationLicenses.Count == 0)
			{
				Skin.AddModuleMessage(this, "No license was found. The module is running in trial mode.", ModuleMessage.ModuleMessageType.BlueInfo);
			}
			else if (!this.licenseSet.ApplicationLicenses.Exists(new Predicate<ApplicationLicense>(this.IsValidLicense)))
			{
				Skin.AddModuleMessage(this, "The license is not valid for this version. Please renew the license to save changes.", ModuleMessage.ModuleMessageType.YellowWarning);
				this.SaveLinkButton.Enabled = false;
			}
			this.moduleSecurity = new ModuleSecurity(base.ModuleConfiguration);
			if (!base.IsPostBack)
			{
				Util.HookOnFocus(this.Page);
				if (this.TaskID.HasValue)
				{
					this.ContentMultiView.SetActiveView(this.DetailsView);
					// TaskID 0 stands for a new task, so the form is reset instead of loaded.
					if (this.TaskID == 0)
					{
						this.ClearDetails();
						return;
					}
					this.LoadTask(this.TaskID.Value);
					return;
				}
				this.ContentMultiView.SetActiveView(this.ListView);
				this.TaskGridView.DataSourceID = this.TaskObjectDataSource.ID;
				// Restores the sort the user had before opening a task; the direction arrives as
				// the integer form of SortDirection written by TaskGridView_RowDataBound, and
				// int.Parse throws if that key is missing or not a number.
				if (!string.IsNullOrEmpty(base.Request.QueryString[Global.QueryStringKeys.SortExpression]))
				{
					this.TaskGridView.Sort(base.Request.QueryString[Global.QueryStringKeys.SortExpression], (SortDirection)Enum.ToObject(typeof(SortDirection), int.Parse(base.Request.QueryString[Global.QueryStringKeys.SortDirection])));
				}
				else
				{
					// Without a saved sort, the grid sorts ascending on its first column.
					this.TaskGridView.Sort(this.TaskGridView.Columns[0].SortExpression, SortDirection.Ascending);
				}
				if (!string.IsNullOrEmpty(base.Request.QueryString[Global.QueryStringKeys.PageViewIndex]))
				{
					this.TaskGridView.PageIndex = int.Parse(base.Request.QueryString[Global.QueryStringKeys.PageViewIndex]);
				}
				// The add link opens the form with TaskID 0 and carries the current URL so the
				// page can return to the same list state.
				this.AddHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection()
				{
					{ Global.QueryStringKeys.TaskID, "0"},
					{ Global.QueryStringKeys.ReturnUrl, base.Request.RawUrl}
				});
				return;
			}
			// On postback in the details view, panel visibility and the code editor startup script
			// are rebuilt from the current dropdown value, because a startup script is only sent
			// with the request that registers it.
			if (this.TaskID.HasValue)
			{
				this.UpdateCommandPanels();
			}
		}

		/// <summary>
		/// Null when the key is absent or empty; any other non-numeric value makes int.Parse throw.
		/// </summary>
		public int? TaskID
		{
			get
			{
				if (string.IsNullOrEmpty(base.Request.QueryString[Global.QueryStringKeys.TaskID]))
				{
					return null;
				}
				return int.Parse(base.Request.QueryString[Global.QueryStringKeys.TaskID]);
			}
		}

		/// <summary>
		/// Runs after the click handlers, so these rules override whatever visibility LoadTask,
		/// ClearDetails or UpdateCommandPanels set earlier in the request.
		/// </summary>
		protected void Page_PreRender(object sender, EventArgs e)
		{
			if (!this.moduleSecurity.CanViewTask)
			{
				this.CommandPanel.Visible = false;
				this.CodePanel.Visible = false;
				this.AssemblyPanel.Visible = false;
			}
			// Without edit rights, both the add, delete and save buttons and all command panels
			// are hidden, even when view rights would show the panels.
			if (!this.moduleSecurity.CanEditTask)
			{
				this.AddHyperLink.Visible = false;
				this.DeleteLinkButton.Visible = false;
				this.SaveLinkButton.Visible = false;
				this.CommandPanel.Visible = false;
				this.CodePanel.Visible = false;
				this.AssemblyPanel.Visible = false;
			}
			// In trial mode the add link disappears once the grid shows more than one row;
			// Rows.Count counts only the rows on the current page.
			if (this.licenseSet.ApplicationLicenses.Count == 0 && this.TaskGridView.Rows.Count > 1)
			{
				this.AddHyperLink.Visible = false;
			}
			if (!this.moduleSecurity.CanExecTask)
			{
				this.RunNowLinkButton.Visible = false;
			}
			HttpContext.Current.Response.AddHeader("P3P", "CP=IDC DSP COR ADM DEVi TAIi PSA PSD IVAi IVDi CONi HIS OUR IND CNT");
		}

		#region IActionable

		/// <summary>
		/// Always returns a new, empty collection, so the module adds no entries to the action
		/// menu.
		/// </summary>
		public ModuleActionCollection ModuleActions
		{
			get { return new ModuleActionCollection(); }
		}
		#endregion

		/// <summary>
		/// Resets the form to the defaults for a new task and hides Run Now and Delete, since no
		/// saved task exists yet.
		/// </summary>
		private void ClearDetails()
		{
			this.BreadcrumbLabel.Text = "";
			this.TaskIDLabel.Text = "";
			this.NameTextBox.Text = "";
			this.DescriptionTextBox.Text = "";
			this.EnabledCheckBox.Checked = true;
			this.ScheduleStartDateTextBox.Text = null;
			this.TimeLapseTextBox.Text = "0";
			this.TimeLapseMeasurementDropDownList.SelectedIndex = 0;
			// The dropdown must contain an item with value "5", or setting SelectedValue throws.
			this.CommandTypeDropDownList.SelectedValue = "5";
			this.CommandTextBox.Text = "";
			this.CodeTextBox.Text = "";
			this.TypeFullNameTextBox.Text = "";
			this.MethodNameTextBox.Text = "";
			// Keeps the visible panel consistent with the default command type just selected.
			this.UpdateCommandPanels();
			this.RunNowLinkButton.Visible = false;
			this.DeleteLinkButton.Visible = false;
		}

		/// <summary>
		/// Starts from ClearDetails so fields with no stored value get defaults, then shows Run Now
		/// and Delete again because a saved task is loaded.
		/// </summary>
		private void LoadTask(int taskID)
		{
			this.ClearDetails();
			this.RunNowLinkButton.Visible = true;
			this.DeleteLinkButton.Visible = true;
			var task = this.taskController.GetTask(taskID);
			ScheduleItem schedule = null;
			this.BreadcrumbLabel.Text = task.Name;
			this.TaskIDLabel.Text = task.TaskID.ToString();
			this.NameTextBox.Text = task.Name;
			this.DescriptionTextBox.Text = task.Description;
			// Schedule fields come from the DNN schedule, not from the task; a task without a
			// schedule shows as disabled with no interval.
			if (task.ScheduleID.HasValue)
			{
				schedule = SchedulingController.GetSchedule(task.ScheduleID.Value);
				this.EnabledCheckBox.Checked = schedule.Enabled;
				// Null.NullDate means no start date; other dates use yyyy/MM/dd, which
				// FillSchedule reads back through DateTime.Parse.
				this.ScheduleStartDateTextBox.Text = (schedule.ScheduleStartDate == Null.NullDate) ? "" : schedule.ScheduleStartDate.ToString("yyyy/MM/dd");
				this.TimeLapseTextBox.Text = schedule.TimeLapse.ToString();
				this.TimeLapseMeasurementDropDownList.SelectedValue = schedule.TimeLapseMeasurement;
			}
			else
			{
				this.EnabledCheckBox.Checked = false;
				this.ScheduleStartDateTextBox.Text = "";
				this.TimeLapseTextBox.Text = "0";
				this.TimeLapseMeasurementDropDownList.SelectedIndex = 0;
			}
			this.CommandTypeDropDownList.SelectedValue = task.CommandType.ToString();
			// Both text boxes edit the same Command field: Program commands go to the command box,
			// and every other type, assembly included, goes to the code box.
			if (task.CommandType == (int)CommandType.Program)
			{
				this.CommandTextBox.Text = task.Command;
			}
			else
			{
				this.CodeTextBox.Text = task.Command;
			}
			this.TypeFullNameTextBox.Text = task.TypeFullName;
			this.MethodNameTextBox.Text = task.MethodName;
			this.UpdateCommandPanels();
		}

		/// <summary>
		/// Copies the form into the task, keeping only the fields the chosen command type uses and
		/// clearing the rest; ScheduleID and CreateDate are left untouched for the caller.
		/// </summary>
		private void FillTask(Task task)
		{
			task.CommandType = int.Parse(this.CommandTypeDropDownList.SelectedValue);
			if (task.CommandType == (int)CommandType.Assembly)
			{
				task.TypeFullName = this.TypeFullNameTextBox.Text;
				task.MethodName = this.MethodNameTextBox.Text;
				task.Command = "";
			}
			else
			{
				task.TypeFullName = "";
				task.MethodName = "";
				if (task.CommandType == (int)CommandType.Program)
				{
					task.Command = this.CommandTextBox.Text;
				}
				else
				{
					task.Command = this.CodeTextBox.Text;
				}
			}
			task.Description = this.DescriptionTextBox.Text;
			task.Name = this.NameTextBox.Text;
			task.UpdateDate = DateTime.UtcNow;
		}

		/// <summary>
		/// Copies the form into a schedule; every field here is overwritten, so on update any
		/// values set on the schedule elsewhere are replaced.
		/// </summary>
		private void FillSchedule(ScheduleItem schedule)
		{
			schedule.FriendlyName = "SyvaTix - " + this.NameTextBox.Text;
			// Every schedule created here runs the same GeneralScheduler type, named by its
			// assembly-qualified name.
			schedule.TypeFullName = "Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler.GeneralScheduler, Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler";
			schedule.ScheduleStartDate = (string.IsNullOrEmpty(this.ScheduleStartDateTextBox.Text)) ? Null.NullDate : DateTime.Parse(this.ScheduleStartDateTextBox.Text);
			// int.Parse throws on an empty or non-numeric interval; the exception reaches the
			// catch in SaveLinkButton_Click.
			schedule.TimeLapse = int.Parse(this.TimeLapseTextBox.Text);
			schedule.TimeLapseMeasurement = this.TimeLapseMeasurementDropDownList.SelectedValue;
			schedule.RetryTimeLapse = -1;
			schedule.RetryTimeLapseMeasurement = "d";
			schedule.RetainHistoryNum = -1;
			schedule.AttachToEvent = "";
			schedule.CatchUpEnabled = false;
			schedule.Enabled = this.EnabledCheckBox.Checked;
			schedule.ObjectDependencies = "";
			schedule.Servers = "";
		}

		/// <summary>
		/// Header, footer and pager rows are skipped; only data rows carry a TaskModel.
		/// </summary>
		protected void TaskGridView_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType != DataControlRowType.DataRow)
			{
				return;
			}
			TaskModel taskModel = (TaskModel)e.Row.DataItem;
			HyperLink taskHyperLink = (HyperLink)e.Row.FindControl("TaskHyperLink");
			// The return URL records the grid's page index, sort direction as an integer and sort
			// expression, which Page_Load reads back when the user returns to the list.
			string returnUrl = Global.RouteUrl(new NameValueCollection()
			{
				{ Global.QueryStringKeys.PageViewIndex, this.TaskGridView.PageIndex.ToString() },
				{ Global.QueryStringKeys.SortDirection, ((int)this.TaskGridView.SortDirection).ToString() },
				{ Global.QueryStringKeys.SortExpression, this.TaskGridView.SortExpression }
			});
			taskHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection()
			{
				{ Global.QueryStringKeys.TaskID, taskModel.TaskID.ToString() },
				{ Global.QueryStringKeys.ReturnUrl, returnUrl}
			});
			taskHyperLink.Text = taskModel.Name;
			// Clicking anywhere in the row opens the same URL as the task link.
			e.Row.Attributes["onclick"] = (string.Concat("location.href='", taskHyperLink.NavigateUrl, "';"));
			// Cell 3 holds the bound interval: 0 blanks it, and a known unit code adds a word, so
			// 5 with "h" shows "5 hours"; an unknown code is appended as it is.
			if (taskModel.TimeLapse == 0)
			{
				e.Row.Cells[3].Text = "";
			}
			else if (taskModel.TimeLapseMeasurement == "s")
			{
				e.Row.Cells[3].Text += " seconds";
			}
			else if (taskModel.TimeLapseMeasurement == "m")
			{
				e.Row.Cells[3].Text += " minutes";
			}
			else if (taskModel.TimeLapseMeasurement == "h")
			{
				e.Row.Cells[3].Text += " hours";
			}
			else if (taskModel.TimeLapseMeasurement == "d")
			{
				e.Row.Cells[3].Text += " days";
			}
			else if (taskModel.TimeLapseMeasurement == "w")
			{
				e.Row.Cells[3].Text += " weeks";
			}
			else if (taskModel.TimeLapseMeasurement == "mo")
			{
				e.Row.Cells[3].Text += " months";
			}
			else
			{
				e.Row.Cells[3].Text += " " + taskModel.TimeLapseMeasurement;
			}
			// Links to the ScheduleView control for this module, passing the schedule ID and the
			// URL-encoded current URL.
			if (taskModel.ScheduleID.HasValue)
			{
				((HyperLink)e.Row.FindControl("ScheduleHyperLink")).NavigateUrl = Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, "ScheduleView", new string[] { "mid=" + this.ModuleId.ToString(), Global.QueryStringKeys.ScheduleID + "=" + taskModel.ScheduleID.Value.ToString(), Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(base.Request.RawUrl) });
			}
			if (!this.moduleSecurity.CanEditTask)
			{
				e.Row.FindControl("FormColumn").Visible = false;
			}
		}

		/// <summary>
		/// Picks the editor height from the command type, 200 px for PowerShell, 100 px for Razor
		/// and 50 px otherwise, then registers the script that attaches the editor to CodeTextBox
		/// by its client ID.
		/// </summary>
		private void RegisterCodeEditorScript()
		{
			string editorHeight = "50";
			if (int.Parse(this.CommandTypeDropDownList.SelectedValue) == (int)CommandType.PowerShell)
			{
				editorHeight = "200";
			}
			else if (int.Parse(this.CommandTypeDropDownList.SelectedValue) == (int)CommandType.Razor)
			{
				editorHeight = "100";
			}
			else if (int.Parse(this.CommandTypeDropDownList.SelectedValue) == (int)CommandType.SQL)
			{
				editorHeight = "50";
			}
			string editorScript = "window.tab$Index = 0;KindEditor.ready(function (a) { window.tab$Index = window.tab$Index + 1; create$index = window.tab$Index; window.NOPE_KINDEDIT = window.NOPE_KINDEDIT = undefined ? create$index : create$index;  window['kindedit$' + window.NOPE_KINDEDIT] = a.create('#" + this.CodeTextBox.ClientID + "', {urlType:'absolute',uploadJson:'/DesktopModules/html/Provider/ImageUploader/UploadHandler.ashx',fileManagerJson:'/DesktopModules/html/Provider/ImageUploader/FileManagerHandler.ashx',allowFileManager:true,cssPath:'/DesktopModules/html/styles/kindeditor.css',cssData:'body {font-size: 12px;line-height:20px;font-family: \"Segoe UI\", helvetica, arial, sans-serif;}',themesPath:'/DesktopModules/html/plugins/themes/', langPath: '/Providers/HtmlEditorProviders/KindEditorProvider/plugins/lang/', resizeType:2, langType:'en-US', id:'" + this.CodeTextBox.ClientID + "', height:'" + editorHeight + "px' }); });";
			// Registered under a fixed key, so a second call in the same request adds no second
			// copy.
			base.Page.ClientScript.RegisterStartupScript(base.GetType(), "CodeTextBoxInitializationScript", editorScript, true);
		}

		/// <summary>
		/// Runs the stored task with the current, unsaved form values applied by FillTask, without
		/// writing them back; any failure, including a missing TaskID, is shown as a red message
		/// instead of being thrown.
		/// </summary>
		protected void RunNowLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				var task = this.taskController.GetTask(this.TaskID.Value);
				this.FillTask(task);
				new TaskRunner(task).Run();
				this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_RunTaskCompleted, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.GreenSuccess));
			}
			catch (Exception ex)
			{
				this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
			}
		}

		/// <summary>
		/// Passes the sort and paging arguments straight to TaskController.GetCount.
		/// </summary>
		public int GetCount(string sortExpression, int maximumRows, int startRowIndex)
		{
			return this.taskController.GetCount(sortExpression, maximumRows, startRowIndex);
		}

		/// <summary>
		/// Maps each task on the requested page to a TaskModel and overlays its schedule when there
		/// is one, which costs one GetSchedule call per scheduled task.
		/// </summary>
		public List<TaskModel> GetTaskModels(string sortExpression, int maximumRows, int startRowIndex)
		{
			List<TaskModel> taskModels = new List<TaskModel>();
			foreach (Task task in this.taskController.GetTasks(sortExpression, maximumRows, startRowIndex))
			{
				TaskModel taskModel = new TaskModel().MapTaskModel(task);
				if (task.ScheduleID != null)
				{
					ScheduleItem schedule = SchedulingController.GetSchedule(task.ScheduleID.Value);
					taskModel.MapTaskModel(schedule);
				}
				taskModels.Add(taskModel);
			}
			return taskModels;
		}

		/// <summary>
		/// An empty TaskIDLabel marks a new task; LoadTask fills it for existing ones.
		/// </summary>
		protected void SaveLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.TaskIDLabel.Text == "")
				{
					// For a new task the schedule is created first so its ID can be stored on the
					// task before Insert.
					ScheduleItem scheduleItem = new ScheduleItem();
					this.FillSchedule(scheduleItem);
					scheduleItem.ScheduleID = SchedulingController.AddSchedule(scheduleItem.TypeFullName,scheduleItem.TimeLapse,scheduleItem.TimeLapseMeasurement,scheduleItem.RetryTimeLapse,scheduleItem.RetryTimeLapseMeasurement,scheduleItem.RetainHistoryNum,scheduleItem.AttachToEvent,scheduleItem.CatchUpEnabled,scheduleItem.Enabled,scheduleItem.ObjectDependencies,scheduleItem.Servers,scheduleItem.FriendlyName,scheduleItem.ScheduleStartDate);
					Task task = new Task();
					this.FillTask(task);
					task.ScheduleID = scheduleItem.ScheduleID;
					task.CreateDate = DateTime.UtcNow;
					this.taskController.Insert(task);
					this.TaskIDLabel.Text = task.TaskID.ToString();
				}
				else
				{
					Task task = this.taskController.GetTask(int.Parse(this.TaskIDLabel.Text));
					this.FillTask(task);
					// An existing task that has no schedule gets a new one attached; otherwise its
					// schedule is updated in place before the task is saved.
					if (!task.ScheduleID.HasValue)
					{
						ScheduleItem scheduleItem = new ScheduleItem();
						this.FillSchedule(scheduleItem);
						scheduleItem.ScheduleID = SchedulingController.AddSchedule(scheduleItem.TypeFullName, scheduleItem.TimeLapse, scheduleItem.TimeLapseMeasurement, scheduleItem.RetryTimeLapse, scheduleItem.RetryTimeLapseMeasurement, scheduleItem.RetainHistoryNum, scheduleItem.AttachToEvent, scheduleItem.CatchUpEnabled, scheduleItem.Enabled, scheduleItem.ObjectDependencies, scheduleItem.Servers, scheduleItem.FriendlyName, scheduleItem.ScheduleStartDate);
						task.ScheduleID = scheduleItem.ScheduleID;
					}
					else
					{
						ScheduleItem schedule = SchedulingController.GetSchedule(task.ScheduleID.Value);
						this.FillSchedule(schedule);
						SchedulingController.UpdateSchedule(schedule);
					}
					this.taskController.Update(task);
				}
				// Passing false ends the request without aborting the thread, so the catch below
				// does not see an abort exception.
				base.Response.Redirect(Globals.NavigateURL(), false);
			}
			catch (Exception ex)
			{
				Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
			}
		}

		/// <summary>
		/// Cancelling stops the grid's own delete through the data source; the schedule and then
		/// the task are removed here instead.
		/// </summary>
		protected void TaskGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			e.Cancel = true;
			Task task = this.taskController.GetTask((int)this.TaskGridView.DataKeys[e.RowIndex].Value);
			if (task.ScheduleID != null)
			{
				SchedulingController.DeleteSchedule(task.ScheduleID.Value);
			}
			this.taskController.Delete(task);
			// When the deleted row was the only one on its page, the grid moves back a page, e.g.
			// from index 2 to 1, and Math.Max keeps it at 0.
			if (this.TaskGridView.Rows.Count == 1)
			{
				this.TaskGridView.PageIndex = Math.Max(0, this.TaskGridView.PageIndex - 1);
			}
			this.TaskGridView.DataBind();
			this.TaskGridView.SelectedIndex = -1;
		}

		/// <summary>
		/// Assembly shows the type and method fields, Program shows the command line box, and every
		/// other type shows the code box and registers its editor script.
		/// </summary>
		private void UpdateCommandPanels()
		{
			if (int.Parse(this.CommandTypeDropDownList.SelectedValue) == (int)CommandType.Assembly)
			{
				this.AssemblyPanel.Visible = true;
				this.CommandPanel.Visible = false;
				this.CodePanel.Visible = false;
				return;
			}
			if (int.Parse(this.CommandTypeDropDownList.SelectedValue) == (int)CommandType.Program)
			{
				this.AssemblyPanel.Visible = false;
				this.CommandPanel.Visible = true;
				this.CodePanel.Visible = false;
				return;
			}
			this.AssemblyPanel.Visible = false;
			this.CommandPanel.Visible = false;
			this.CodePanel.Visible = true;
			this.RegisterCodeEditorScript();
		}

		/// <summary>
		/// Same removal order as TaskGridView_RowDeleting, but starting from the task in the query
		/// string and then leaving the page; a missing TaskID throws and is handled by the catch.
		/// </summary>
		protected void DeleteLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				Task task = this.taskController.GetTask(this.TaskID.Value);
				if (task.ScheduleID != null)
				{
					SchedulingController.DeleteSchedule(task.ScheduleID.Value);
				}
				this.taskController.Delete(task);
				base.Response.Redirect(Globals.NavigateURL(), false);
			}
			catch (Exception ex)
			{
				Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
			}
		}

		/// <summary>
		/// Used as the predicate for ApplicationLicenses.Exists; checks a license against the
		/// product name, the request host, a server variable, the client address and the running
		/// assembly's version.
		/// </summary>
		private bool IsValidLicense(ApplicationLicense license)
		{
			return license.IsValid("<product-name>", base.Request.Url.Host, base.Request.ServerVariables["<server-variable>"], base.Request.UserHostAddress, Assembly.GetExecutingAssembly().GetName().Version.ToString(), default(int?));
		}
	}
}
