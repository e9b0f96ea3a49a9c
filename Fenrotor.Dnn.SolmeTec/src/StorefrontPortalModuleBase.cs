using System;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Modules;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Base of the store's module controls and display templates. A template is loaded inside a
    /// module control, so its module context is looked up among its ancestors when it has none.
    /// </summary>
    public class StorefrontPortalModuleBase : PortalModuleBase
    {
        /// <summary>
        /// The module setting that links a module to one seller of the portal.
        /// </summary>
        public const string SellerIDSettingKey = "SellerID";

        private Configuration configuration;
        private ModuleSecurity moduleSecurity;
        private Seller seller;
        private bool sellerRead;

        public new ModuleInstanceContext ModuleContext
        {
            get
            {
                // A context without Configuration counts as missing, so nested templates use the
                // context of the module control that loaded them.
                if (base.ModuleContext != null && base.ModuleContext.Configuration != null)
                {
                    return base.ModuleContext;
                }
                PortalModuleBase module = GetPortalModuleContext(this.Parent);
                return module != null ? module.ModuleContext : null;
            }
        }

        public new ModuleInfo ModuleConfiguration
        {
            get
            {
                return this.ModuleContext.Configuration;
            }
            set
            {
                base.ModuleConfiguration = value;
            }
        }

        /// <summary>
        /// The portal's store configuration, read once per request from the cache.
        /// </summary>
        public Configuration Configuration
        {
            get
            {
                if (this.configuration == null)
                {
                    this.configuration = new ConfigurationController().GetCachedConfigurationByPortal(this.PortalId);
                }
                return this.configuration;
            }
        }

        /// <summary>
        /// The current user's rights on this module.
        /// </summary>
        public ModuleSecurity ModuleSecurity
        {
            get
            {
                if (this.moduleSecurity == null)
                {
                    this.moduleSecurity = new ModuleSecurity(this.ModuleConfiguration);
                }
                return this.moduleSecurity;
            }
        }

        /// <summary>
        /// The seller the module is linked to by its "SellerID" setting; null when none is set.
        /// </summary>
        public int? SellerID
        {
            get
            {
                int sellerID;
                ModuleInfo module = this.ModuleContext != null ? this.ModuleContext.Configuration : null;
                if (module != null && module.ModuleSettings[SellerIDSettingKey] != null && int.TryParse(module.ModuleSettings[SellerIDSettingKey].ToString(), out sellerID))
                {
                    return sellerID;
                }
                return null;
            }
        }

        /// <summary>
        /// The linked seller of this portal; null when none is linked or it is deleted.
        /// </summary>
        public Seller Seller
        {
            get
            {
                if (!this.sellerRead)
                {
                    this.seller = this.SellerID.HasValue ? new SellerController().GetCachedSeller(this.PortalId, this.SellerID.Value) : null;
                    this.sellerRead = true;
                }
                return this.seller;
            }
        }

        /// <summary>
        /// The session values of the current request, read by the templates as this.SessionStore.
        /// </summary>
        public SessionValues SessionStore
        {
            get { return SessionValues.Instance; }
        }

        /// <summary>
        /// Hands each call on to Fenrotor.Dnn.SessionStore, whose members are static.
        /// </summary>
        public sealed class SessionValues
        {
            internal static readonly SessionValues Instance = new SessionValues();

            private SessionValues() { }

            public object GetValue(string key) { return Fenrotor.Dnn.SessionStore.GetValue(key); }
            public object GetValue(string sessionID, string key) { return Fenrotor.Dnn.SessionStore.GetValue(sessionID, key); }
            public T GetValue<T>(string key) { return Fenrotor.Dnn.SessionStore.GetValue<T>(key); }
            public T GetValue<T>(string sessionID, string key) { return Fenrotor.Dnn.SessionStore.GetValue<T>(sessionID, key); }
            public void SetValue(string key, object value) { Fenrotor.Dnn.SessionStore.SetValue(key, value); }
            public void SetValue(string sessionID, string key, object value) { Fenrotor.Dnn.SessionStore.SetValue(sessionID, key, value); }
            public void SetValue(string key, object value, TimeSpan slidingExpiration) { Fenrotor.Dnn.SessionStore.SetValue(key, value, slidingExpiration); }
            public void SetValue(string key, string value, TimeSpan slidingExpiration) { Fenrotor.Dnn.SessionStore.SetValue(key, value, slidingExpiration); }
            public void SetValue(string sessionID, string key, object value, TimeSpan slidingExpiration) { Fenrotor.Dnn.SessionStore.SetValue(sessionID, key, value, slidingExpiration); }
        }

        /// <summary>
        /// The nearest module control, from the control upward, that has a configured module;
        /// null when there is none.
        /// </summary>
        public PortalModuleBase GetPortalModuleContext(Control control)
        {
            for (Control current = control; current != null; current = current.Parent)
            {
                PortalModuleBase module = current as PortalModuleBase;
                if (module == null)
                {
                    continue;
                }
                // PortalModuleBase's own context, not the one a derived control looks up.
                ModuleInstanceContext context = module.ModuleContext;
                if (context != null && context.Configuration != null)
                {
                    return module;
                }
            }
            return null;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Both cultures use the Gregorian calendar so dates parse and format the same in
            // every locale.
            Thread.CurrentThread.CurrentCulture.DateTimeFormat.Calendar = new GregorianCalendar();
            Thread.CurrentThread.CurrentUICulture.DateTimeFormat.Calendar = new GregorianCalendar();

            base.OnLoad(e);
        }
    }
}
