using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Lists the display templates of one template folder: each sub-folder and each .ascx file,
    /// by name (the item's text, which the settings screens store) with its path as the value.
    /// </summary>
    [ValidationProperty("SelectedValue")]
    public partial class DisplayTemplateDropDownListControl : StorefrontPortalModuleBase
    {
        protected DropDownList DisplayTemplateDropDownList;

        public ListItemCollection Items
        {
            get { return this.DisplayTemplateDropDownList.Items; }
        }

        public int SelectedIndex
        {
            get { return this.DisplayTemplateDropDownList.SelectedIndex; }
            set { this.DisplayTemplateDropDownList.SelectedIndex = value; }
        }

        public ListItem SelectedItem
        {
            get { return this.DisplayTemplateDropDownList.SelectedItem; }
        }

        public string SelectedValue
        {
            get { return this.DisplayTemplateDropDownList.SelectedValue; }
            set { this.DisplayTemplateDropDownList.SelectedValue = value; }
        }

        /// <summary>
        /// Fills the list from the template folder (app-relative, or absolute from the site root); its
        /// App_LocalResources folder holds the templates' texts, not a template.
        /// With showNone an empty first item stands for "no template chosen". The portal's own
        /// templates (the folder under the module's Portals/{PortalId}/) come before the shared
        /// ones; a name found in both is listed once, as the loaders take the portal's first.
        /// </summary>
        public void Populate(string templateFolder, bool showNone, bool includePortalTemplates, bool includeSharedTemplates)
        {
            this.DisplayTemplateDropDownList.Items.Clear();
            if (showNone)
            {
                this.DisplayTemplateDropDownList.Items.Add(new ListItem(string.Empty, string.Empty));
            }

            string folder = templateFolder.StartsWith("/") || templateFolder.StartsWith("~") ? templateFolder : "~/" + templateFolder;
            folder = folder.TrimEnd('/') + "/";

            var folders = new List<string>();
            if (includePortalTemplates && folder.StartsWith(Global.FilePaths.ModuleFolder, StringComparison.OrdinalIgnoreCase))
            {
                // Portals/_default/... has its portal twin in Portals/{PortalId}/...; other module
                // folders have theirs under Portals/{PortalId}/.
                string rest = folder.Substring(Global.FilePaths.ModuleFolder.Length);
                rest = rest.StartsWith("Portals/_default/", StringComparison.OrdinalIgnoreCase) ? rest.Substring("Portals/_default/".Length) : rest;
                folders.Add(Global.FilePaths.ModuleFolder + "Portals/" + this.PortalId + "/" + rest);
            }
            if (includeSharedTemplates)
            {
                folders.Add(folder);
            }

            foreach (string virtualFolder in folders)
            {
                string physicalFolder = this.MapPath(virtualFolder);
                if (!Directory.Exists(physicalFolder))
                {
                    continue;
                }

                var templates = Directory.GetDirectories(physicalFolder).Where(d => Path.GetFileName(d) != "App_LocalResources").Select(d => new { Name = Path.GetFileName(d), Path = virtualFolder + Path.GetFileName(d) + "/" })
                    .Concat(Directory.GetFiles(physicalFolder, "*.ascx").Select(f => new { Name = Path.GetFileNameWithoutExtension(f), Path = virtualFolder + Path.GetFileName(f) }))
                    .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase);

                foreach (var template in templates)
                {
                    if (this.DisplayTemplateDropDownList.Items.FindByText(template.Name) == null)
                    {
                        this.DisplayTemplateDropDownList.Items.Add(new ListItem(template.Name, template.Path));
                    }
                }
            }
        }
    }

    /// <summary>
    /// The template folders (Templates/Storefront/{Family}Display, where their modules load them
    /// from) of the display families that a settings screen names by type.
    /// </summary>
    public static class DisplayTemplateType
    {
        public const string ProductSearch = Global.FilePaths.ModuleFolder + "Templates/Storefront/ProductSearchDisplay";
        public const string ProductShowcase = Global.FilePaths.ModuleFolder + "Templates/Storefront/ProductShowcaseDisplay";
    }
}
