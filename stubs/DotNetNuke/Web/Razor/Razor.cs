// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Web.Razor, DNN's Razor host. The pages run on
// ASP.NET Web Pages (System.Web.WebPages / System.Web.WebPages.Razor / System.Web.Razor, from Mono); a .cshtml is
// compiled by ASP.NET's build manager (the Web Pages Razor build provider) and rendered with the module's context.
using System;
using System.IO;
using System.Web;
using System.Web.Compilation;
using System.Web.WebPages;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Modules;
using DotNetNuke.Web.Razor.Helpers;

namespace DotNetNuke.Web.Razor
{
    /// <summary>Base page of a module's Razor script: the Web Pages page plus the Dnn, Html and Url helpers.</summary>
    public abstract class DotNetNukeWebPage : WebPageBase
    {
        private dynamic model;

        protected internal DnnHelper Dnn { get; internal set; }

        protected internal HtmlHelper Html { get; internal set; }

        protected internal UrlHelper Url { get; internal set; }

        /// <summary>The resource file the page's texts are read from (the one given to the RazorEngine).</summary>
        public string LocalResourceFile { get; internal set; }

        public dynamic Model
        {
            get { return model ?? (model = PageContext.Model); }
            set { model = value; }
        }

        protected override void ConfigurePage(WebPageBase parentPage)
        {
            base.ConfigurePage(parentPage);

            // A child page (layout, partial) runs in its parent's request and module.
            Context = parentPage.Context;
            var parent = parentPage as DotNetNukeWebPage;
            if (parent != null)
            {
                Dnn = parent.Dnn;
                Html = parent.Html;
                Url = parent.Url;
                LocalResourceFile = parent.LocalResourceFile;
            }
        }

        internal void SetContext(ModuleInstanceContext context, string localResourceFile)
        {
            LocalResourceFile = localResourceFile;
            Dnn = new DnnHelper(context);
            Html = new HtmlHelper(context, localResourceFile);
            Url = new UrlHelper(context);
        }
    }

    /// <summary>A Razor page with a typed model.</summary>
    public abstract class DotNetNukeWebPage<TModel> : DotNetNukeWebPage where TModel : class
    {
        private TModel model;

        public new TModel Model
        {
            get { return model ?? (model = PageContext == null ? null : PageContext.Model as TModel); }
            set { model = value; }
        }
    }

    /// <summary>Compiles a module's .cshtml and renders it with the module's context.</summary>
    public class RazorEngine
    {
        public RazorEngine(string razorScriptFile, ModuleInstanceContext moduleContext, string localResourceFile)
        {
            RazorScriptFile = razorScriptFile;
            ModuleContext = moduleContext;
            LocalResourceFile = localResourceFile ?? Path.Combine(Path.GetDirectoryName(razorScriptFile), Localization.LocalResourceDirectory, Path.GetFileName(razorScriptFile) + ".resx").Replace('\\', '/');

            Type compiledType = BuildManager.GetCompiledType(RazorScriptFile);
            if (compiledType == null)
                throw new InvalidOperationException("The Razor script " + RazorScriptFile + " could not be compiled.");

            Webpage = Activator.CreateInstance(compiledType) as DotNetNukeWebPage;
            if (Webpage == null)
                throw new InvalidOperationException("The Razor script " + RazorScriptFile + " does not inherit from DotNetNukeWebPage.");

            Webpage.Context = HttpContext;
            Webpage.VirtualPath = VirtualPathUtility.ToAppRelative(RazorScriptFile);
            Webpage.SetContext(ModuleContext, LocalResourceFile);
        }

        protected string RazorScriptFile { get; set; }

        protected ModuleInstanceContext ModuleContext { get; set; }

        protected string LocalResourceFile { get; set; }

        public DotNetNukeWebPage Webpage { get; private set; }

        protected HttpContextBase HttpContext
        {
            get { return new HttpContextWrapper(System.Web.HttpContext.Current); }
        }

        public void Render(TextWriter writer)
        {
            Webpage.ExecutePageHierarchy(new WebPageContext(HttpContext, Webpage, null), writer, Webpage);
        }

        public void Render<T>(TextWriter writer, T model)
        {
            Webpage.ExecutePageHierarchy(new WebPageContext(HttpContext, Webpage, model), writer, Webpage);
        }
    }
}

namespace DotNetNuke.Web.Razor.Helpers
{
    /// <summary>The page's module, tab, portal and user.</summary>
    public class DnnHelper
    {
        private readonly ModuleInstanceContext _context;

        public DnnHelper(ModuleInstanceContext context)
        {
            _context = context;
        }

        public ModuleInfo Module
        {
            get { return _context.Configuration; }
        }

        public TabInfo Tab
        {
            get { return _context.PortalSettings.ActiveTab; }
        }

        public PortalSettings Portal
        {
            get { return _context.PortalSettings; }
        }

        public UserInfo User
        {
            get { return _context.PortalSettings.UserInfo; }
        }
    }

    /// <summary>Texts of the page's resource file.</summary>
    public class HtmlHelper
    {
        private readonly ModuleInstanceContext _context;
        private readonly string _resourceFile;

        public HtmlHelper(ModuleInstanceContext context, string resourcefile)
        {
            _context = context;
            _resourceFile = resourcefile;
        }

        public object GetLocalizedString(string key)
        {
            return Localization.GetString(key, _resourceFile);
        }
    }

    /// <summary>Links to the page's module.</summary>
    public class UrlHelper
    {
        private readonly ModuleInstanceContext _context;

        public UrlHelper(ModuleInstanceContext context)
        {
            _context = context;
        }
    }
}
