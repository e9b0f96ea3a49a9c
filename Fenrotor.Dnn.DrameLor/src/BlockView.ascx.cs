/*
 * Shows a module's block of HTML. Page_Init loads the module's content record once, and the
 * Content property returns its Html only when that record exists and is published, running DNN
 * token replacement when the module setting asks for it. For users who may edit, Page_Load adds a
 * startup script that opens a modal dialog from the contextual menu image. ModuleActions adds an
 * Edit Block action that opens EditorView in a dnnModal window, passing the content id and the
 * current raw URL.
 */
using DotNetNuke.Entities.Modules;

using DotNetNuke.Entities.Modules.Actions;

using DotNetNuke.Framework;

using DotNetNuke.Security;

using Fenrotor.Business.Fenrotor.DrameLor;
using Content = Fenrotor.Business.Fenrotor.DrameLor.Content;

using System;


using System.Collections.Generic;


using System.Web;

using System.Web.UI.WebControls;



namespace Fenrotor.Dnn.DrameLor

{
    /// <summary>Provides a view for viewing the block content.</summary>

    public class BlockView : PortalModuleBase, IActionable

    {

        private ContentController contentController = new ContentController();

        /// <summary>
        /// Set in Page_Init and read later by ModuleActions and Content; it stays null when the
        /// module has no content record yet.
        /// </summary>
        private Content content;



        /// <summary>Page init event, used to load the content.</summary>

        /// <param name="sender">The sender of the event, the page</param>

        /// <param name="e">The events arguments</param>

        protected void Page_Init(object sender, System.EventArgs e)

        {

            // Loading at init means the record is already there when the action menu and the
            // markup read it later in the page cycle.
            content = contentController.GetContentByModule(ModuleId);

        }



        protected void Page_Load(System.Object sender, System.EventArgs e)

        {

            // Only users with edit rights on the module get the dialog script; other visitors get
            // plain output.
            if (IsEditable)

            {

                string script =

                    @"$(document).ready(function ($)

                    {

                        $('form').dblclick(function(event)

                        {

                            event.stopPropagation();

                            event.preventDefault();



                            var $this = $('img.MVC3-Contextual-Menu-Image');

                            if ($this)

                            {

                                var predefined = { dialogClass: ""no-close"", modal: true, buttons: { } };

                                $this.attr("""", """").dialog(predefined);

                            }

                        });



                        $('form').delegate('img.MVC3-Contextual-Menu-Image', 'click', function(event)

                        {

                            event.stopPropagation();

                            event.preventDefault();



                            var $this = $('img.MVC3-Contextual-Menu-Image');



                            var predefined = { dialogClass: ""no-close"", modal: true, buttons: { } };

                            $this.attr("""", """").dialog(predefined);

                        });

                    });";

                // The fixed key and page type register the script once per page, even when several
                // editable blocks are on it; the final true makes ASP.NET wrap it in script tags.
                Page.ClientScript.RegisterStartupScript(Page.GetType(), @"OnDoubleClickScript", script, true);

            }

        }

        #region ModuleActions

        /// <summary>Collects a list of the controls actions.</summary>

        public ModuleActionCollection ModuleActions

        {

            get
            {

                var actions = new ModuleActionCollection();

                // With no record the id parameter is 0, which EditorView reads as a new block and
                // inserts on save. The raw URL is URL-encoded, so its own query string travels as
                // one value.
                var parameters = new List<string>() { Fenrotor.Common.Constants.ContentIdQSKey + "=" + (content == null ? 0 : content.ContentID).ToString(), "content=" + HttpUtility.UrlEncode(Request.RawUrl) };



				// The action URL is a javascript call that opens the EditorView edit URL in a
				// dnnModal window, passing the module id; DNN shows it only at Edit access level.
				actions.Add(GetNextActionID(),

                            "Edit Block",

                            ModuleActionType.EditContent,

                            "",

                            "",

                            "javascript:dnnModal.show('" + EditUrl(null, null, ControlKeys.EditorView, parameters.ToArray()) + "',false,550,950,true,'" + ModuleId.ToString() + "');",

                            false,

                            SecurityAccessLevel.Edit, true, false);

                return actions;

            }

        }

        #endregion





        public string Content

        {

            get
            {

                // A missing record and an unpublished record both render as an empty string.
                if (content != null && content.Published)

                {

                    // The setting is stored as a string. Tokens are replaced only when it is
                    // present and parses to true; a value other than true or false makes
                    // bool.Parse throw.
                    if (Settings[Fenrotor.Common.Constants.TokenReplaceSetting] != null &&

                        bool.Parse((string)Settings[Fenrotor.Common.Constants.TokenReplaceSetting]))

                            return StringTokenizer.ReplaceTokens(content.Html, ModuleConfiguration, UserInfo, PortalId, false);

                    else

                        return content.Html;

                }

                else

                    return "";

            }

        }

    }

}
