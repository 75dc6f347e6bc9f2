using Daltetia.TuneDriveModule.Module.Providers;

namespace Daltetia.TuneDriveModule.Module.Properties
{
    /// <summary>
    /// User-scoped settings of the tune module, kept in user.config: the graph shown for a
    /// multi-channel output selection and the saved curve colours.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Eq")]
        public MultipleOutputChannelSelectedGraphType MultiOutputChannelGraphMode
        {
            get => (MultipleOutputChannelSelectedGraphType)this["MultiOutputChannelGraphMode"];
            set => this["MultiOutputChannelGraphMode"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        public CurveColorConfigCollection CurveAppearanceConfig
        {
            get => (CurveColorConfigCollection)this["CurveAppearanceConfig"];
            set => this["CurveAppearanceConfig"] = value;
        }
    }
}
