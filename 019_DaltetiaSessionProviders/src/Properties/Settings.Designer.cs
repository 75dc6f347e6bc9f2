namespace Daltetia.Session.Providers.Properties
{
    /// <summary>
    /// User-scoped settings kept in user.config: the Base64 XML brand registrations and group
    /// list, and the main window's state.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BrandAuthorisation
        {
            get
            {
                return ((string)(this["BrandAuthorisation"]));
            }
            set
            {
                this["BrandAuthorisation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Grouping
        {
            get
            {
                return ((string)(this["Grouping"]));
            }
            set
            {
                this["Grouping"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.Xml)]
        public global::Daltetia.Session.Providers.WindowStateSession WindowState
        {
            get
            {
                return ((global::Daltetia.Session.Providers.WindowStateSession)(this["WindowState"]));
            }
            set
            {
                this["WindowState"] = value;
            }
        }
    }
}
