using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mars.Common.Logging;

namespace Mars.Common.Profiles
{
	/// <summary>
	/// Profiles are named sets of the registered modules' User settings, one file each in the
	/// user data folder's Profiles. General settings stay app-wide.
	/// </summary>
	public class ProfileManager
	{
		private readonly ModuleAppSettings[] modules;
		private bool loading;

		public ProfileManager(params ModuleAppSettings[] modules)
		{
			this.modules = modules;
			foreach (var module in modules)
			{
				module.ModuleSettings.PropertyChanged += (s, e) =>
				{
					if (Current != null && !loading && module.GetConfigSettings(SettingsType.User).Contains(e.PropertyName))
						foreach (var each in modules)
							each.LatestProfileModifiedCallback();
				};
			}
		}

		/// <summary>
		/// The profile loaded last, or null.
		/// </summary>
		public string Current { get; private set; }

		private static string FileName(string name)
		{
			return Path.Combine(AppInfo.UserDataDir, "Profiles", name + ".xml");
		}

		/// <summary>
		/// Sets the modules' User settings from the profile; a profile not saved yet keeps the
		/// current settings.
		/// </summary>
		public void Load(string name)
		{
			var file = FileName(name);
			if (File.Exists(file))
			{
				var root = XDocument.Load(file).Root;
				loading = true;
				try
				{
					foreach (var module in modules)
					{
						var names = module.GetConfigSettings(SettingsType.User);
						foreach (var setting in root.Elements("module").Where(e => (string)e.Attribute("id") == module.ModuleId).Elements("setting"))
						{
							var settingName = (string)setting.Attribute("name");
							if (!names.Contains(settingName))
								continue;
							var value = new SettingsPropertyValue(module.ModuleSettings.Properties[settingName]) { SerializedValue = setting.Value };
							module.ModuleSettings[settingName] = value.PropertyValue;
						}
					}
				}
				finally
				{
					loading = false;
				}
				Log.InfoFormat("Profile '{0}' loaded", name);
			}
			else
			{
				Log.WarnFormat("Profile '{0}' not found; it starts from the current settings", name);
			}
			Current = name;
			foreach (var module in modules)
				module.ProfileChangedCallback(name);
		}

		/// <summary>
		/// Writes the modules' User settings into the profile.
		/// </summary>
		public void Save(string name)
		{
			foreach (var module in modules)
				module.ProfileSavingCallback();
			var root = new XElement("profile", modules.Select(module => new XElement("module",
				new XAttribute("id", module.ModuleId),
				module.GetConfigSettings(SettingsType.User)
					.Select(settingName => new SettingsPropertyValue(module.ModuleSettings.Properties[settingName]) { PropertyValue = module.ModuleSettings[settingName] })
					.Where(value => value.PropertyValue != null)
					.Select(value => new XElement("setting", new XAttribute("name", value.Name), value.SerializedValue)))));
			Directory.CreateDirectory(Path.GetDirectoryName(FileName(name)));
			root.Save(FileName(name));
			Log.InfoFormat("Profile '{0}' saved", name);
			foreach (var module in modules)
				module.ProfileUpdatedCallback(name);
		}
	}
}
