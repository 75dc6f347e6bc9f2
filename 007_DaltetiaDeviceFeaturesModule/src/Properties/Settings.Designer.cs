namespace Daltetia.Device.Features.Module.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveCloneFilesToFolder {
            get {
                return ((string)(this["SaveCloneFilesToFolder"]));
            }
            set {
                this["SaveCloneFilesToFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelectedArchiveFolder {
            get {
                return ((string)(this["LastSelectedArchiveFolder"]));
            }
            set {
                this["LastSelectedArchiveFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveDeviceSettingsFilesToFolder {
            get {
                return ((string)(this["SaveDeviceSettingsFilesToFolder"]));
            }
            set {
                this["SaveDeviceSettingsFilesToFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveFactorySettingsFilesToFolder {
            get {
                return ((string)(this["SaveFactorySettingsFilesToFolder"]));
            }
            set {
                this["SaveFactorySettingsFilesToFolder"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenArchiveFileFromFolder {
            get {
                return ((string)(this["OpenArchiveFileFromFolder"]));
            }
            set {
                this["OpenArchiveFileFromFolder"] = value;
            }
        }
    }
}
