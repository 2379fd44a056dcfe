using Mars.Common;

namespace Mars.inPhoto.Voice.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public bool VoiceControlEnabled {
            get {
                return ((bool)(this["VoiceControlEnabled"]));
            }
            set {
                this["VoiceControlEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public int ControlSwitch {
            get {
                return ((int)(this["ControlSwitch"]));
            }
            set {
                this["ControlSwitch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public int CaptureToTwain {
            get {
                return ((int)(this["CaptureToTwain"]));
            }
            set {
                this["CaptureToTwain"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public int CaptureToFile {
            get {
                return ((int)(this["CaptureToFile"]));
            }
            set {
                this["CaptureToFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public int UpdateAeAf {
            get {
                return ((int)(this["UpdateAeAf"]));
            }
            set {
                this["UpdateAeAf"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public bool VoiceInformantEnabled {
            get {
                return ((bool)(this["VoiceInformantEnabled"]));
            }
            set {
                this["VoiceInformantEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsProviderAttribute(typeof(VoiceSettingsProvider))]
        public bool SapiSupportChecked {
            get {
                return ((bool)(this["SapiSupportChecked"]));
            }
            set {
                this["SapiSupportChecked"] = value;
            }
        }
    }
}
