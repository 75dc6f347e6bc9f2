using System.Configuration;
using System.Diagnostics;

namespace Daltetia.Host.Properties {

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : ApplicationSettingsBase {

        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        public Settings() {
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppTheme {
            get => (string)this["AppTheme"];
            set => this["AppTheme"] = value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string AppAccentColor {
            get => (string)this["AppAccentColor"];
            set => this["AppAccentColor"] = value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("10")]
        public int MeterDecayInterval {
            get => (int)this["MeterDecayInterval"];
            set => this["MeterDecayInterval"] = value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("10")]
        public int MeterPeakHoldDecayInterval {
            get => (int)this["MeterPeakHoldDecayInterval"];
            set => this["MeterPeakHoldDecayInterval"] = value;
        }
    }
}
