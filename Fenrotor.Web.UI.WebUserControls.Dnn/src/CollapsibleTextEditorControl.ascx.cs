/*
 * Wraps a DNN TextEditor in a panel that is hidden unless IsExpanded is true, next to an image
 * that reveals it. Clicking the image shows the panel and hides the image entirely in the browser.
 * The server is not told about this, so on the next request Page_Load applies IsExpanded again.
 * Most properties pass straight through to the editor. IsExpanded is kept in view state and
 * defaults to false.
 */
#region Header

#endregion

#region Imports

using System.ComponentModel;

#endregion

namespace Fenrotor.Web.UI.WebUserControls.Dnn
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.UI.UserControls;

    /// <summary>
    /// A DNN User Control which contains a collapsible text editor.
    /// </summary>
    public class CollapsibleTextEditorControl : PortalModuleBase
    {
        protected HtmlGenericControl CollapsiblePanel;

        protected TextEditor MainTextEditor;

        protected Image EditImage;

        /// <summary>
        /// Page load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The display style is reapplied on every load, including postbacks, so it always
            // reflects the current IsExpanded value.
            if (IsExpanded)
            {
                CollapsiblePanel.Style["display"] = "block";
            }
            else
            {
                CollapsiblePanel.Style["display"] = "none";
            }

            // The script uses ClientID so it finds the panel by its rendered id even when naming
            // containers prefix it.
            EditImage.Attributes["onclick"] = "document.getElementById('" + this.CollapsiblePanel.ClientID + "').style.display='block'; this.style.display='none';";
        }

        /// <summary>
        /// DefaultValue only informs designers and serializers; it does not set the editor's value.
        /// </summary>
        [DefaultValue(true)]
        public bool ChooseMode
        {
            get { return MainTextEditor.ChooseMode; }
            set { MainTextEditor.ChooseMode = value; }
        }

        [DefaultValue(true)]
        public bool ChooseRender
        {
            get { return MainTextEditor.ChooseRender; }
            set { MainTextEditor.ChooseRender = value; }
        }

        [DefaultValue("RICH")]
        public string DefaultMode
        {
            get { return MainTextEditor.DefaultMode; }
            set { MainTextEditor.DefaultMode = value; }
        }

        public Unit Height
        {
            get { return MainTextEditor.Height; }
            set { MainTextEditor.Height = value; }
        }

        public Unit Width
        {
            get { return MainTextEditor.Width; }
            set { MainTextEditor.Width = value; }
        }

        [DefaultValue(true)]
        public bool HtmlEncode
        {
            get { return MainTextEditor.HtmlEncode; }
            set { MainTextEditor.HtmlEncode = value; }
        }

        public string Mode
        {
            get { return MainTextEditor.Mode; }
            set { MainTextEditor.Mode = value; }
        }

        public string Text
        {
            get { return MainTextEditor.Text; }
            set { MainTextEditor.Text = value; }
        }

        /// <summary>
        /// Reads and writes the Text of the editor's RichText child directly, not the editor's own
        /// Text.
        /// </summary>
        public string RichText
        {
            get { return MainTextEditor.RichText.Text; }
            set { MainTextEditor.RichText.Text = value; }
        }

        public string TextRenderMode
        {
            get { return MainTextEditor.TextRenderMode; }
            set { MainTextEditor.TextRenderMode = value; }
        }

        /// <summary>
        /// Gives access to editor settings that this control does not forward.
        /// </summary>
        public TextEditor TextEditor
        {
            get { return MainTextEditor; }
        }

        public bool IsExpanded
        {
            get
            {
                // The first read stores false in view state, so even reading the getter changes
                // view state.
                if (this.ViewState["IsExpanded"] == null)
                {
                    this.ViewState["IsExpanded"] = false;
                }
                return (bool)this.ViewState["IsExpanded"];
            }
            set { this.ViewState["IsExpanded"] = value; }
        }
    }
}
