/*
 * Creates or edits one wiki topic inside a DNN module instance. The topic, an optional saved
 * version and an optional parent come from query-string values. On the first request, Page_Load
 * checks the user's rights and that the topic belongs to this module, then fills the form through
 * LoadTopic or LoadDefaults. Page_PreRender runs on every request and sets which of move, delete
 * and save the user may use, and it also disables saving when the license checks fail. On save,
 * the handler inserts a new Topic or updates an existing one, first storing its prior state as a
 * TopicVersion when versioning is on; whether TopicIDLabel is empty decides which of the two
 * happens.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.ZenvaRel
{

	public class TopicControl : WikiPortalModuleBase
	{
		#region Declarations

		/// <summary>
		/// Data access for topics and their saved versions, created once in the constructor and
		/// shared by the load, save and delete paths.
		/// </summary>
		private TopicController topicController;
		private TopicVersionController topicVersionController;

		protected PlaceHolder MessagePlaceHolder;
		protected Panel TopicPanel;
		protected LabelControl TopicIDLabelControl;
		protected Label TopicIDLabel;
		protected LabelControl ParentTopicIDLabelControl;
		protected TopicDropDownListControl ParentTopicIDDropDownList;
		protected LabelControl NameLabelControl;
		protected TextBox NameTextBox;
		protected RequiredFieldValidator NameRequiredFieldValidator;
		protected LabelControl DisplayOrderLabelControl;
		protected RequiredFieldValidator DisplayOrderRequiredFieldValidator;
		protected TextBox DisplayOrderTextBox;
		protected LabelControl PublishedLabelControl;
		protected CheckBox PublishedCheckBox;
		protected LabelControl EnabledLabelControl;
		protected CheckBox EnabledCheckBox;
		protected LabelControl ExpandedLabelControl;
		protected CheckBox ExpandedCheckBox;
		protected LabelControl TopicContentLabelControl;
		protected LabelControl TopicSelectorLabelControl;
		protected TopicDropDownListControl TopicDropDownListControl;
		protected TextEditor TopicContentTextEditor;
		protected LabelControl AllowCommentLabelControl;
		protected CheckBox AllowCommentCheckBox;
		protected LabelControl LockCommentLabelControl;
		protected CheckBox LockCommentCheckBox;
		protected LabelControl UrlNameLabelControl;
		protected TextBox UrlNameTextBox;
		protected LabelControl PageTitleLabelControl;
		protected TextBox PageTitleTextBox;
		protected LabelControl MetaKeywordsLabelControl;
		protected TextBox MetaKeywordsTextBox;
		protected LabelControl MetaDescriptionLabelControl;
		protected TextBox MetaDescriptionTextBox;
		protected LabelControl ChangeNotesLabelControl;
		protected TextBox ChangeNotesTextBox;
		protected LinkButton CancelLinkButton;
		protected LinkButton DeleteLinkButton;
		protected LinkButton SaveLinkButton;

		#endregion

		#region Contructors

		public TopicControl()
		{
			this.topicController = new TopicController();
			this.topicVersionController = new TopicVersionController();
		}

		#endregion
    
		#region Properties

		/// <summary>
		/// A missing topic key yields 0, which every handler treats as adding a new topic; a
		/// non-numeric value makes int.Parse throw.
		/// </summary>
		public int TopicID
		{
			get
			{
				return int.Parse(Request.QueryString[Constants.TopicQuerystringKey] ?? "0");
			}
		}

		/// <summary>
		/// Optional version whose text fields are shown in place of the live topic's; null when
		/// tivid is absent or empty.
		/// </summary>
		public int? TopicVersionID
		{
			get
			{
				if (string.IsNullOrEmpty(Request.QueryString["tivid"]))
					return null;
				else
					return int.Parse(Request.QueryString["tivid"]);
			}
		}

		/// <summary>
		/// Optional parent to preselect in the parent list; null when ptid is absent or empty.
		/// </summary>
		public int? ParentTopicID
		{
			get
			{
				if (string.IsNullOrEmpty(Request.QueryString["ptid"]))
					return null;
				else
					return int.Parse(Request.QueryString["ptid"]);
			}
		}

		#endregion

		#region Event Handlers

		protected void Page_Load(object sender, EventArgs e)
		{
			// Checks and form filling run only on the first request; on postback the controls keep
			// their posted and view-state values, so the user's edits survive.
			if (!Page.IsPostBack)
			{
				if (this.TopicID != 0)
				{
					// Either the edit right or the delete right is enough to open an existing
					// topic; PreRender later shows Save and Delete separately, according to each
					// right.
					if (!Global.HasEditTopicAccess(ModuleId, this.TopicID, UserInfo) && !Global.HasDeleteTopicAccess(ModuleId, this.TopicID, UserInfo))
						throw new ArgumentException("Current user does not have permissions to edit/delete the specified topic.");
				    var topic = this.topicController.GetTopic(this.TopicID);
					// Rejects a topic id that belongs to another module instance, so the form only
					// ever loads topics owned by this module.
					if (topic == null || topic.ModuleID != this.ModuleId)
						throw new ArgumentException("Topic with the specified id do not exist in the current module instance.");
					if (this.ParentTopicID != null)
					{
					    var topicP = this.topicController.GetTopic(ParentTopicID.Value);
						if (topicP == null || topicP.ModuleID != ModuleId)
							throw new ArgumentException("Topic with the specified parent id do not exist in the current module instance.");
					}
					if (this.TopicVersionID != null)
					{
					    var topicVersion = this.topicVersionController.GetTopicVersion(this.TopicVersionID.Value);
						// A version must belong to the requested topic; for example, tid=5 with a
						// version whose TopicID is 7 throws here.
						if (topicVersion == null || topicVersion.TopicID != this.TopicID)
							throw new ArgumentException("Topic version with the specified id do not exist for the specified topic.");
					}
					LoadTopic();
				}
				else
				{
					if (!Global.HasAddTopicAccess(ModuleId, this.TopicID, UserInfo))
						throw new ArgumentException("Current user not have permissions to add a new topic.");
					LoadDefaults();
				}
			}
		}

		private void Page_PreRender(object sender, EventArgs e)
		{
			// Runs on postbacks too, so the button state matches the current rights even after a
			// failed save.
			ParentTopicIDDropDownList.Enabled = (Global.HasMoveTopicAccess(ModuleId, this.TopicID, UserInfo));
			if (this.TopicID != 0)
				DeleteLinkButton.Visible = Global.HasDeleteTopicAccess(ModuleId, this.TopicID, UserInfo);
			if (this.TopicID != 0)
				SaveLinkButton.Visible = Global.HasEditTopicAccess(ModuleId, this.TopicID, UserInfo);
			// With no application license, an info message is shown and, only when adding, the
			// module is capped at ten active topics.
			var license = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, typeof(WikiView), new LicenseControl("ZenvaRel", Server.MapPath("~/desktopmodules/fenrotor/wiki/Doc/License.htm")),true);
		    if (license.ApplicationLicenses.Count == 0)
			{
				Skin.AddModuleMessage(this, "requires an application license.", ModuleMessage.ModuleMessageType.BlueInfo);
				// TopicID 0 means adding; if the cached active list already holds 10 topics, Save
				// is disabled, while edits to existing topics stay allowed.
				if (TopicID == 0 && topicController.GetCachedSortedActiveTopics(ModuleId).Count() >= 10)
				{
					//
					// Limit topic number for free.
					//
					SaveLinkButton.Enabled = false;
					Skin.AddModuleMessage(this, "Maximum topics reached, upgrade to add more topics.", ModuleMessage.ModuleMessageType.YellowWarning);
				}
			}
			else
			{
				// When licenses exist, at least one must pass IsValid for the module name, request
				// host, local address, client address and this assembly's version; otherwise
				// saving is disabled.
				if (!license.ApplicationLicenses.Exists(a => a.IsValid("ZenvaRel", Request.Url.Host, Request.ServerVariables["LOCAL_ADDR"], Request.GetUserHostAddress(), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString())))
				{
					Skin.AddModuleMessage(this, "The license provided is not valid or expired.", ModuleMessage.ModuleMessageType.YellowWarning);
					SaveLinkButton.Enabled = false;
				}
			}

		}
		#endregion

		#region Private Methods

		private void LoadTopic()
		{
			// Resets every control first, so all fields start from defaults; LoadDefaults also
			// hides Delete and ChangeNotes, which are shown again at the end of this method.
			LoadDefaults();

			var topic = this.topicController.GetTopic(this.TopicID);
			this.TopicIDLabel.Text = topic.TopicID.ToString();
			this.ParentTopicIDDropDownList.Populate(this.ModuleId, topic.TopicID);
			// The parent list uses the value x for no parent; SaveTopicToEntity reads the same
			// sentinel back as a null ParentTopicID.
			if (topic.ParentTopicID != null)
				this.ParentTopicIDDropDownList.Items.FindByValue(topic.ParentTopicID.ToString()).Selected = true;
			else
				this.ParentTopicIDDropDownList.Items.FindByValue("x").Selected = true;
			this.NameTextBox.Text = topic.Name.GetValue();
			this.DisplayOrderTextBox.Text = topic.DisplayOrder.ToString();
			this.UrlNameTextBox.Text = topic.UrlName.GetValue();
			this.PageTitleTextBox.Text = topic.PageTitle.GetValue();
			this.MetaDescriptionTextBox.Text = topic.MetaDescription.GetValue();
			this.MetaKeywordsTextBox.Text = topic.MetaKeywords.GetValue();
			this.PublishedCheckBox.Checked = topic.Published;
			this.EnabledCheckBox.Checked = topic.Enabled;
			this.ExpandedCheckBox.Checked = topic.Expanded;
			this.AllowCommentCheckBox.Checked = topic.AllowComment;
			this.LockCommentCheckBox.Checked = topic.LockComment;
			this.TopicContentTextEditor.RichText.Text = topic.TopicContent.GetValue();

			// When a version is requested, its name, URL name, page title, meta fields and content
			// replace the live values, while the display order, flags and parent stay as in the
			// live topic.
			if(this.TopicVersionID != null)
			{
				var topicVersion = this.topicVersionController.GetTopicVersion(this.TopicVersionID.Value);
				this.NameTextBox.Text = topicVersion.Name.GetValue();
				this.UrlNameTextBox.Text = topicVersion.UrlName.GetValue();
				this.PageTitleTextBox.Text = topicVersion.PageTitle.GetValue();
				this.MetaDescriptionTextBox.Text = topicVersion.MetaDescription.GetValue();
				this.MetaKeywordsTextBox.Text = topicVersion.MetaKeywords.GetValue();
				this.TopicContentTextEditor.RichText.Text = topicVersion.TopicContent.GetValue();
			}

			// Change notes and Delete only apply to a topic that already exists.
			this.ChangeNotesTextBox.Visible = true;
			this.DeleteLinkButton.Visible = true;
		}

		#endregion

		#region Event Handlers

		protected void CancelLinkButton_Click(object sender, EventArgs e)
		{
			// Follows the rtnurl return address only when IsLocalUrl accepts it, and otherwise
			// goes to the module's default page; passing false lets the request finish instead of
			// ending it at once.
			if (IsLocalUrl(Request.QueryString["rtnurl"]))
				Response.Redirect(Request.QueryString["rtnurl"], false);
			else
				Response.Redirect(Globals.NavigateURL(), false);
		}

		#endregion

		#region Methods

		private bool IsLocalUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;
			Uri absoluteUri;
			if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
				return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
					&& string.Equals(absoluteUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			// Anything that does not parse as absolute is taken as relative, except text starting
			// with //, /\ or \, which browsers may read as pointing at another host.
			return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
		}

		/// <summary>
		/// Sets the new-topic defaults: no id, published, enabled, comments allowed and display
		/// order 0; the empty TopicIDLabel is what SaveLinkButton_Click reads as an insert.
		/// </summary>
		private void LoadDefaults()
		{
			this.TopicIDLabel.Text = "";
			this.ParentTopicIDDropDownList.Populate(this.ModuleId);
			this.TopicDropDownListControl.Populate(ModuleId);
			if (this.ParentTopicID != null)
				this.ParentTopicIDDropDownList.Items.FindByValue(this.ParentTopicID.ToString()).Selected = true;
			else
				this.ParentTopicIDDropDownList.Items.FindByValue("x").Selected = true;
			this.AllowCommentCheckBox.Checked = true;
			this.LockCommentCheckBox.Checked = false;
			this.NameTextBox.Text = "";
			this.DisplayOrderTextBox.Text = "0";
			this.UrlNameTextBox.Text = "";
			this.PageTitleTextBox.Text = "";
			this.MetaDescriptionTextBox.Text = "";
			this.MetaKeywordsTextBox.Text = "";
			this.PublishedCheckBox.Checked = true;
			this.EnabledCheckBox.Checked = true;
			this.ExpandedCheckBox.Checked = false;
			this.TopicContentTextEditor.RichText.Text = "";
			this.ChangeNotesTextBox.Text = "";
			this.ChangeNotesTextBox.Visible = false;
			this.DeleteLinkButton.Visible = false;
		}

		/// <summary>
		/// Copies the form values onto a new or loaded entity; each localized text field is passed
		/// to ContentLocale.SetValue together with its previous value instead of being assigned
		/// directly.
		/// </summary>
		private void SaveTopicToEntity(Topic topic)
		{
			topic.AllowComment = this.AllowCommentCheckBox.Checked;
			topic.LockComment = this.LockCommentCheckBox.Checked;
			topic.MetaDescription = ContentLocale.SetValue(topic.MetaDescription, this.MetaDescriptionTextBox.Text);
			topic.MetaKeywords = ContentLocale.SetValue(topic.MetaKeywords, this.MetaKeywordsTextBox.Text);
			topic.ModuleID = this.ModuleId;
			topic.Name = ContentLocale.SetValue(topic.Name, this.NameTextBox.Text);
			// A non-numeric display order throws here, and the save handler's outer catch then
			// shows the message to the user.
			topic.DisplayOrder = int.Parse(this.DisplayOrderTextBox.Text);
			topic.PageTitle = ContentLocale.SetValue(topic.PageTitle, this.PageTitleTextBox.Text);
			if (this.ParentTopicIDDropDownList.SelectedValue != "x")
				topic.ParentTopicID = int.Parse(this.ParentTopicIDDropDownList.SelectedValue);
			else
				topic.ParentTopicID = null;
			topic.Published = this.PublishedCheckBox.Checked;
			topic.Enabled = this.EnabledCheckBox.Checked;
			topic.Expanded = this.ExpandedCheckBox.Checked;
			topic.TopicContent = ContentLocale.SetValue(topic.TopicContent, Util.CleanDnnRichText(this.TopicContentTextEditor.RichText.Text));
			topic.UpdateDate = DateTime.UtcNow;
			topic.UrlName = ContentLocale.SetValue(topic.UrlName, this.UrlNameTextBox.Text);
			// A UserId of 0 or less is stored as a null user.
			topic.UserID = (UserId > 0) ? UserId : (int?)null;
		}

		protected void SaveLinkButton_Click(object sender, EventArgs e)
		{
			List<string> queryList;
			string redirectUrl;
			// Nothing is written unless all validators on the page pass.
			if (Page.IsValid)
			{
				try
				{
					// An empty label means LoadDefaults prepared the form, so this save is an
					// insert.
					if (this.TopicIDLabel.Text == "")
					{
						var topic = new Topic();
						topic.CreateDate = DateTime.UtcNow;
						topic.Deleted = false;
						topic.DisplayOrder = 1000;
						SaveTopicToEntity(topic);
						topicController.Insert(topic);

						queryList = new List<string>();
						// Builds the link to the new topic from the id set by Insert plus its URL
						// name, or its name when the URL name is empty; both are passed to
						// Util.OptimizeQueryValue and the result is URL-encoded.
						queryList.Add(Constants.TopicQuerystringKey + "=" + Server.UrlEncode(Util.OptimizeQueryValue((topic.TopicID).ToString(), (string.IsNullOrEmpty(topic.UrlName.GetValue()) ? topic.Name.GetValue() : topic.UrlName.GetValue()))));
						redirectUrl = Globals.NavigateURL("", queryList.ToArray());
						// The redirect does not end the request, so the notification and module
						// synchronization below still run; a failed notification is logged and
						// does not undo the insert.
						Response.Redirect(redirectUrl, false);

						try
						{
							Global.NotifyTopicAdded(ModuleConfiguration, topic);
						}
						catch (Exception exc)
						{
							Exceptions.ProcessModuleLoadException(this, exc, false);
						}
					}
					else
					{
                        var topic = topicController.GetTopic(int.Parse(TopicIDLabel.Text));
                        var config = (new ConfigurationController()).GetCachedConfigurationByModule(ModuleId);
				        
                        // With versioning on, the topic is copied into a version before
                        // SaveTopicToEntity overwrites it, so the version row holds the previous
                        // state plus this edit's change notes.
                        if (config.TopicVersionActive)
						{
                            var topicVersion = new TopicVersion();
							topicVersion.LoadFrom(topic);
							topicVersion.ChangeNotes = this.ChangeNotesTextBox.Text;
							topicVersion.CreateDate = DateTime.UtcNow;
							topicVersion.CreateUserID = (UserId > 0) ? UserId : (int?)null;
							topicVersion.Operation = (int)OperationType.Edit;
							topicVersion.UpdateDate = DateTime.UtcNow;
							topicVersionController.Insert(topicVersion);
							// When a maximum item count is configured, DeleteExpired is called
							// with it to trim this topic's stored versions.
							if (config.TopicVersionMaxItems != null)
								topicVersionController.DeleteExpired(TopicID, (int)config.TopicVersionMaxItems);
						}
						SaveTopicToEntity(topic);
						topicController.Update(topic);

						if (IsLocalUrl(Request.QueryString["rtnurl"]))
							Response.Redirect(Request.QueryString["rtnurl"], false);
						else
							Response.Redirect(Globals.NavigateURL(), false);

						try
						{
							Global.NotifyTopicUpdated(ModuleConfiguration, topic);
						}
						catch (Exception exc)
						{
							Exceptions.ProcessModuleLoadException(this, exc, false);
						}
					}

					// Runs after both insert and update, so the module is synchronized whichever
					// branch was taken.
					ModuleController.SynchronizeModule(this.ModuleId);

				}
				catch (Exception exc)
				{
					// Any failure while saving or redirecting is shown in the message placeholder
					// and also logged.
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));
					Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
				}
			}
		}

		protected void DeleteLinkButton_Click(object sender, EventArgs e)
		{
			try
			{
				// The id comes from the label that LoadTopic filled, not from the query string.
				var topic = topicController.GetTopic(int.Parse(TopicIDLabel.Text));
				try
				{
					// Subscribers are notified before the soft delete; a notification error is
					// logged and the delete still goes ahead.
					Global.NotifyTopicDeleted(ModuleConfiguration, topic);
				}
				catch (Exception exc)
				{
					Exceptions.ProcessModuleLoadException(this, exc, false);
				}
				// The delete only goes through SoftDeleteTopic; after it, the module is
				// synchronized and the user is sent to the default page.
				topicController.SoftDeleteTopic(topic.TopicID);
				ModuleController.SynchronizeModule(this.ModuleId);
				Response.Redirect(Globals.NavigateURL(), false);
			}
			catch (Exception exc)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
			}
		}
		#endregion
    
	}
}
