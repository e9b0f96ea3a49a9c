/*
 * Renders the currency module through the display template named in the store configuration.
 * Page_Init resolves the template file, searching the portal's own DisplayTemplates folder before
 * the shared one and preferring Template.ascx over Template.cshtml in each. An .ascx template is
 * loaded as a control during Init. A .cshtml template is rendered with RazorEngine in
 * Page_PreRender, which reads the file path that Init stored in the fields.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Razor;

namespace Fenrotor.Dnn.SolmeTec
{
    public class ViewSolmeTecCurrency : StorefrontPortalModuleBase, IActionable
    {
        /// <summary>
        /// Init fills these fields and PreRender reads them. If Init fails before setting them, the
        /// empty path matches neither extension and nothing renders.
        /// </summary>
        private string displayTemplateFile = "";
        private string displayTemplatePath = "";
        private string displayTemplate = "";

        protected PlaceHolder DynamicControlPlaceHolder;

        protected void Page_Init(object sender, EventArgs e)
        {
            try
            {
                // Ajax and anti-forgery support are requested so that the templates can call the
                // site's web services from the client.
                ServicesFramework.Instance.RequestAjaxScriptSupport();
                ServicesFramework.Instance.RequestAjaxAntiForgerySupport();
                
                displayTemplate = Configuration.CurrencyDisplayTemplate;

                displayTemplatePath = (ControlPath + "DisplayTemplates/" + PortalId + "/" + displayTemplate);
                displayTemplateFile = (displayTemplatePath + "/Template.ascx");
                if (!File.Exists(MapPath(displayTemplateFile)))
                {
                    displayTemplateFile = (displayTemplatePath + "/Template.cshtml");
                    if (!File.Exists(MapPath(displayTemplateFile)))
                    {
                        displayTemplatePath = (ControlPath + "DisplayTemplates/" + displayTemplate);
                        displayTemplateFile = (displayTemplatePath + "/Template.ascx");
                        // The last fallback is the shared Template.cshtml, set without checking
                        // that it exists. A missing file therefore surfaces as an exception during
                        // PreRender.
                        if (!File.Exists(MapPath(displayTemplateFile)))
                        {
                            displayTemplateFile = (displayTemplatePath + "/Template.cshtml");
                        }
                    }
                }

                if (displayTemplateFile.EndsWith(".ascx"))
                {
                    DynamicControlPlaceHolder.Controls.Add(base.LoadControl(displayTemplateFile));
                }
            }
            catch (Exception exc)
            {
                // Load errors are reported through the platform's module exception handling, with
                // the template name prefixed to the message.
                Exceptions.ProcessModuleLoadException("> Template: " + displayTemplate + " <br />" + exc.Message, this, exc);
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            try
            {
                if (displayTemplateFile.EndsWith(".cshtml"))
                {
                    // The Razor engine also loads Helper.cshtml from the same template folder.
                    var engine = new RazorEngine(displayTemplateFile, ModuleContext, (displayTemplatePath + "/Helper.cshtml"));

                    using (var sw = new StringWriter())
                    {
                        engine.Render(sw);
                        // The rendered HTML is added as a literal control, after any controls
                        // added during Init.
                        DynamicControlPlaceHolder.Controls.Add(new LiteralControl(sw.ToString()));
                    }
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException("> Template: " + displayTemplate + " <br />" + exc.Message, this, exc);
            }
        }

        public ModuleActionCollection ModuleActions
        {
            get
            {
                // The module adds no menu actions, and each read returns a new empty collection.
                return new ModuleActionCollection();
            }
        }
    }
}
