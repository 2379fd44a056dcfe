namespace BackgroundCorrection.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProvider(typeof(BackgroundCorrection.BackgroundCorrectionSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Enabled {
            get {
                return ((bool)(this["Enabled"]));
            }
            set {
                this["Enabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProvider(typeof(BackgroundCorrection.BackgroundCorrectionSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Mode {
            get {
                return ((int)(this["Mode"]));
            }
            set {
                this["Mode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProvider(typeof(BackgroundCorrection.BackgroundCorrectionSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("Low")]
        public string Preset {
            get {
                return ((string)(this["Preset"]));
            }
            set {
                this["Preset"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProvider(typeof(BackgroundCorrection.BackgroundCorrectionSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ProcessPreview {
            get {
                return ((bool)(this["ProcessPreview"]));
            }
            set {
                this["ProcessPreview"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsProvider(typeof(BackgroundCorrection.BackgroundCorrectionSettingsProvider))]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::BackgroundCorrection.CorrectionPresets Presets {
            get {
                return ((global::BackgroundCorrection.CorrectionPresets)(this["Presets"]));
            }
            set {
                this["Presets"] = value;
            }
        }
    }
}
