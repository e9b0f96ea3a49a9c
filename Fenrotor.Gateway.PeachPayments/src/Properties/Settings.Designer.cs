namespace Fenrotor.Gateway.PeachPayments.Properties {
    /// <summary>
    /// Application settings read by the processor: the gateway endpoints and the names and values of
    /// the request and reply fields. Each can be overridden in the host's configuration.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://secure.peachpayments.com/xml")]
        public string PeachXmlIntegratorLiveUrl {
            get {
                return ((string)(this["PeachXmlIntegratorLiveUrl"]));
            }
        }
    }
}
