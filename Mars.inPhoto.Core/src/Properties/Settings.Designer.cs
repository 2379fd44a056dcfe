namespace Mars.inPhoto.Core.Properties {
	
	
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
		[global::System.Configuration.DefaultSettingValueAttribute("5")]
		public int FaceTrackingSpeed {
			get {
				return ((int)(this["FaceTrackingSpeed"]));
			}
			set {
				this["FaceTrackingSpeed"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool EnableImageProcessing {
			get {
				return ((bool)(this["EnableImageProcessing"]));
			}
			set {
				this["EnableImageProcessing"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool EnableFaceDetection {
			get {
				return ((bool)(this["EnableFaceDetection"]));
			}
			set {
				this["EnableFaceDetection"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool EnableFaceTracking {
			get {
				return ((bool)(this["EnableFaceTracking"]));
			}
			set {
				this["EnableFaceTracking"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool TwainBackup {
			get {
				return ((bool)(this["TwainBackup"]));
			}
			set {
				this["TwainBackup"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool OverwriteExistingImage {
			get {
				return ((bool)(this["OverwriteExistingImage"]));
			}
			set {
				this["OverwriteExistingImage"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("IDImageProcessing")]
		public string ImageProcessingType {
			get {
				return ((string)(this["ImageProcessingType"]));
			}
			set {
				this["ImageProcessingType"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("SemiAuto")]
		public global::Mars.Common.Processing.ImageProcessorMode ImageProcessingMode {
			get {
				return ((global::Mars.Common.Processing.ImageProcessorMode)(this["ImageProcessingMode"]));
			}
			set {
				this["ImageProcessingMode"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("0")]
		public int Rotation {
			get {
				return ((int)(this["Rotation"]));
			}
			set {
				this["Rotation"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string Language {
			get {
				return ((string)(this["Language"]));
			}
			set {
				this["Language"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string Profile {
			get {
				return ((string)(this["Profile"]));
			}
			set {
				this["Profile"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("ImageWithoutAnnotations")]
		public global::Mars.inPhoto.Core.Profiles.ResultImageSavingOption ResultImageSavingOption {
			get {
				return ((global::Mars.inPhoto.Core.Profiles.ResultImageSavingOption)(this["ResultImageSavingOption"]));
			}
			set {
				this["ResultImageSavingOption"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string CaptureFolder {
			get {
				return ((string)(this["CaptureFolder"]));
			}
			set {
				this["CaptureFolder"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string PostProcessTool {
			get {
				return ((string)(this["PostProcessTool"]));
			}
			set {
				this["PostProcessTool"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("50701")]
		public int MessengerPort {
			get {
				return ((int)(this["MessengerPort"]));
			}
			set {
				this["MessengerPort"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("50703")]
		public int TwainPort {
			get {
				return ((int)(this["TwainPort"]));
			}
			set {
				this["TwainPort"] = value;
			}
		}
	}
}
