/*
 * Wraps a DropDownList of topics so that pages can set it up and read the selection through
 * pass-through properties. Populate loads the module's sorted active topics, clears the list and
 * has PopulateList walk the topic tree depth-first from the topics with no parent, adding each
 * topic right after its parent, indented one step per level. A topic ID can be excluded, which
 * also leaves out its whole subtree, because recursion only follows topics that were added.
 * ShowEmptyRoot lives in ViewState and must be set before Populate for the root item to appear. A
 * change in the inner list is raised again as this control's own event, with this control as the
 * sender.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using Fenrotor.Data.Dnn;
using System.Text;

namespace Fenrotor.Dnn.ZenvaRel
{
    [ValidationProperty("SelectedValue")]
    public partial class TopicDropDownListControl : WikiPortalModuleBase
    {
        /// <summary>
        /// Raised by TopicDropDownList_SelectedIndexChanged with this control as the sender, so
        /// subscribers attach here rather than to the inner list.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        public bool AutoPostBack
        {
            get
            {
                return this.TopicDropDownList.AutoPostBack;
            }
            set
            {
                this.TopicDropDownList.AutoPostBack = value;
            }
        }

        public bool CausesValidation
        {
            get
            {
                return this.TopicDropDownList.CausesValidation;
            }
            set
            {
                this.TopicDropDownList.CausesValidation = value;
            }
        }

        /// <summary>
        /// Stored as the inner list's onchange attribute, so the script is rendered on the select
        /// element; setting it replaces any earlier script.
        /// </summary>
        public string OnClientChange
        {
            get
            {
                return this.TopicDropDownList.Attributes["onchange"];
            }
            set
            {
                this.TopicDropDownList.Attributes["onchange"] = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.TopicDropDownList.Enabled;
            }
            set
            {
                this.TopicDropDownList.Enabled = value;
            }
        }

        public Unit Width
        {
            get
            {
                return this.TopicDropDownList.Width;
            }
            set
            {
                this.TopicDropDownList.Width = value;
            }
        }

        public Unit Height
        {
            get
            {
                return this.TopicDropDownList.Height;
            }
            set
            {
                this.TopicDropDownList.Height = value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this.TopicDropDownList.SelectedIndex;
            }
            set
            {
                this.TopicDropDownList.SelectedIndex = value;
            }
        }

        public ListItemCollection Items
        {
            get
            {
                return this.TopicDropDownList.Items;
            }
        }

        public ListItem SelectedItem
        {
            get
            {
                return this.TopicDropDownList.SelectedItem;
            }
        }

        /// <summary>
        /// This is the property named in ValidationProperty, so validators see the selected topic
        /// ID, or "x" when the root item is selected; set it after Populate so the value is among
        /// the items.
        /// </summary>
        public string SelectedValue
        {
            get
            {
                return this.TopicDropDownList.SelectedValue;
            }
            set
            {
                this.TopicDropDownList.SelectedValue = value;
            }
        }

        /// <summary>
        /// Reads false until it is set; keeping it in ViewState means it survives postbacks without
        /// being set again.
        /// </summary>
        public bool ShowEmptyRoot
        {
            get
            {
                return this.ViewState["_ShowEmptyRoot"] != null ? (bool)this.ViewState["_ShowEmptyRoot"] : false;
            }
            set
            {
                this.ViewState["_ShowEmptyRoot"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public void ClearSelection()
        {
            this.TopicDropDownList.ClearSelection();
        }

        /// <summary>
        /// Passes 0, which PopulateList treats as "exclude nothing".
        /// </summary>
        public void Populate(int moduleID)
        {
            this.Populate(moduleID, 0);
        }

        /// <summary>
        /// Clearing first removes the items of any earlier call, which also lets the root item be
        /// added again when ShowEmptyRoot is on.
        /// </summary>
        public void Populate(int moduleID, int excludeTopicID)
        {
            List<Topic> topics = new TopicController().GetSortedActiveTopics(moduleID).ToList();
            TopicDropDownList.Items.Clear();
            this.PopulateList(topics, null, 0, excludeTopicID);
        }

        /// <summary>
        /// Called first with a null parent at level 0; each call scans the whole list with FindAll,
        /// once for the root and once per added topic.
        /// </summary>
        private void PopulateList(List<Topic> topics, Topic parentTopic, int level, int excludeTopicID)
        {
            // The root item is added only while the list is empty, so only on the first call. Its
            // value "x" is what TopicControl reads as "no parent".
            if (this.ShowEmptyRoot && TopicDropDownList.Items.Count == 0)
            {
                ListItem pItem = new ListItem("Topic Test", "x");
                this.TopicDropDownList.Items.Add(pItem);
            }

            // A null or empty topic list adds nothing beyond the optional root item.
            if (topics != null && topics.Count() > 0)
            {
                List<Topic> childTopics;

                if (parentTopic == null)
                {
                    // Only topics whose parent is null start the tree, so a topic whose parent is
                    // not in the active list is never reached.
                    childTopics = topics.FindAll(by => by.ParentTopicID == null);
                }
                else
                {
                    childTopics = topics.FindAll(c => c.ParentTopicID == parentTopic.TopicID);
                }

                // Eight &nbsp; per level, so level 2 gives 16. They are HTML-decoded into
                // non-breaking space characters, which the item text keeps after encoding instead
                // of showing the entity text.
                string spaces = new StringBuilder().Insert(0, "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;", level).ToString();

                foreach (Topic topic in childTopics)
                {
                    // Skipping a topic also skips the recursion into it; for example, excluding
                    // topic 5, which has child 9, leaves out both.
                    if (excludeTopicID == 0 || topic.TopicID != excludeTopicID)
                    {
                        // The text is the indentation plus the localized name from
                        // ContentLocale.GetValue, and the value is the topic ID as a string.
                        ListItem item = new ListItem(Server.HtmlDecode(spaces)
                            + ContentLocale.GetValue(topic.Name),
                                topic.TopicID.ToString()
                                );

                        this.TopicDropDownList.Items.Add(item);
                        // Recursing right after the add puts each subtree directly under its
                        // parent, for example A, then A's children at level 1, then B.
                        this.PopulateList(topics, topic, level + 1, excludeTopicID);
                    }
                }
            }
        }

        /// <summary>
        /// The null check lets the inner list change without error when nothing has subscribed.
        /// </summary>
        protected void TopicDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }
    }
}
