/*
 * Typed application settings: two per-user strings, IgnoreVersionFW and IgnoreVersionAP, both
 * empty by default, and an application-scoped update server address that the program can only read
 * through its property.
 */
namespace RaltaNor.Properties {
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the single instance so its indexer can be used from several threads,
        /// such as the background update checks and the UI thread.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IgnoreVersionFW {
            get { return ((string)(this["IgnoreVersionFW"])); }
            set { this["IgnoreVersionFW"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IgnoreVersionAP {
            get { return ((string)(this["IgnoreVersionAP"])); }
            set { this["IgnoreVersionAP"] = value; }
        }

        /// <summary>
        /// The update server's base address; the live updates read FW/ and AP/ below it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://updates.vendor.example:800/Release/DFS100/")]
        public string UpdateServerUrl {
            // There is no setter; code that needs another address, as the tests do, writes through
            // the indexer under the key "UpdateServerUrl".
            get { return ((string)(this["UpdateServerUrl"])); }
        }
    }
}
