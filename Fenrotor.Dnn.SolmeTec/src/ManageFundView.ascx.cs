using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Modules;
using DotNetNuke.Web.Razor;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
  /// <summary>
  ///  The ManageFundView PortalModuleBase is used to render the view to fund and personal funds.
  /// </summary>
  public class ManageFundView : StorefrontPortalModuleBase
  {
    // Template file name for html view
    string displayTemplateFile = "";
    // Template path for matching to html view as razor
    string displayTemplatePath = "";
    /// <summary>
    /// Left holding the last candidate tried, so error messages name the template that failed.
    /// </summary>
    string displayTemplate = "";

    protected PlaceHolder DynamicControlPlaceHolder;

    /// <summary>Event handler on page init action</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Init(object sender, EventArgs e)
    {
      try
      {
        ServicesFramework.Instance.RequestAjaxScriptSupport();
        ServicesFramework.Instance.RequestAjaxAntiForgerySupport();

        // The configured display template is tried first, then the default one.
        List<string> displayTemplates = new List<string>();
        displayTemplates.Add("ManageFundView");
        displayTemplates.Add(Configuration.ManageFundDisplayTemplate);
        // Walks from the end, so the configured template is tried before the default
        // "ManageFundView" at index 0.
        for (int i = displayTemplates.Count - 1; i >= 0; i--)
        {
          displayTemplate = displayTemplates[i];

          // Names starting with "razor" or "control", in any case, are looked up under the module
          // folder; every other name is a user template.
          if ((displayTemplate.ToLower().StartsWith("razor") || displayTemplate.ToLower().StartsWith("control")))
          {
            // DisplayTemplate is razor or control
            displayTemplatePath = this.ControlPath + "DesktopModules/TUNER_Storefront/" + displayTemplate;
            displayTemplateFile = displayTemplatePath + "/Views/ManageFundView.cshtml";
            if (!File.Exists(MapPath(displayTemplateFile)))
            {
              // A missing file falls through to the next candidate; if none exists, the path and
              // file stay set to the last one tried and rendering fails later.
              continue; // Try previous display template value
            }
            else
            {
              break;
            }
          }
          else
          {
            // DisplayTemplate is user template
            // First look at our Views as user template, in a portal based folder
            displayTemplatePath = this.ControlPath + "Portals/" + this.PortalId.ToString() + "/_default/Views/" + displayTemplate;
            // A user template is searched first in this portal's own folder, so a portal can
            // override the shared copy of the same name.
            displayTemplateFile = displayTemplatePath + "/ManageFundView.cshtml";
            if (File.Exists(MapPath(displayTemplateFile)))
            {
              break;
            }
            // Look at Views as user template, in a shared folder
            displayTemplatePath = this.ControlPath + "Views/" + displayTemplate;
            displayTemplateFile = displayTemplatePath + "/ManageFundView.cshtml";
            if (File.Exists(MapPath(displayTemplateFile)))
            {     
              break;
            }
          }
        }
      }
      catch (Exception exc)
      {
        Exceptions.ProcessModuleLoadException("Unable to locate Display Template file '" + displayTemplate + "': " + exc.Message, this, exc);
      }
    }

    /// <summary>Page on pre render</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_PreRender(object sender, EventArgs e)
    {
      try
      {
        // The Support/_default.cshtml beside the chosen template is passed as the layout, so each
        // template folder needs one.
        RazorEngine engine = new RazorEngine(displayTemplateFile, ModuleContext, displayTemplatePath + "/Support/_default.cshtml");
        using (StringWriter sw = new StringWriter())
        {
          engine.Render(sw);

          // Output is rendered to a string first, so a render error adds nothing partial to the
          // page.
          DynamicControlPlaceHolder.Controls.Add(new LiteralControl(sw.ToString()));
        }
      }
      catch (Exception exc)
      {
        // Also catches the case where no candidate file was found during init.
        Exceptions.ProcessModuleLoadException("Unable to render Display Template file '" + displayTemplate + "': " + exc.Message, this, exc);
      }
    }
  }
}
