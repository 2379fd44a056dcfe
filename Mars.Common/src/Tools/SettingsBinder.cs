using System;
using System.Configuration;
using System.Windows.Forms;

namespace Mars.Common.Tools
{
	/// <summary>
	/// Writes a control's property into a setting, and saves the settings, whenever the property
	/// changes.
	/// </summary>
	public class SettingsBinder
	{
		private readonly ApplicationSettingsBase settings;

		public SettingsBinder(ApplicationSettingsBase settings)
		{
			this.settings = settings;
		}

		public void AddBinging(Control control, string controlProperty, string settingName)
		{
			var property = control.GetType().GetProperty(controlProperty);
			var changed = control.GetType().GetEvent(controlProperty + "Changed");
			changed.AddEventHandler(control, new EventHandler((s, e) =>
			{
				settings[settingName] = property.GetValue(control, null);
				settings.Save();
			}));
		}
	}
}
