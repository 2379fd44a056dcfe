using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;

namespace Mars.Common.Profiles
{
	/// <summary>
	/// A module's settings as the profile system sees them: the module id, its settings object, the
	/// names it stores in profiles and the callbacks the profile system invokes.
	/// </summary>
	public abstract class ModuleAppSettings
	{
		private readonly List<KeyValuePair<string, SettingsType>> configSettings = new List<KeyValuePair<string, SettingsType>>();

		public abstract string ModuleId { get; }
		public abstract ApplicationSettingsBase ModuleSettings { get; }
		public abstract Action<string> ProfileChangedCallback { get; }
		public abstract Action<string> ProfileUpdatedCallback { get; }
		public abstract Action ProfileSavingCallback { get; }
		public abstract Action LatestProfileModifiedCallback { get; }

		/// <summary>
		/// The setting names registered with this type.
		/// </summary>
		public string[] GetConfigSettings(SettingsType type)
		{
			return configSettings.Where(setting => setting.Value == type).Select(setting => setting.Key).ToArray();
		}

		protected PropertyNames<TSettings> PropertiesFor<TSettings>()
		{
			return new PropertyNames<TSettings>();
		}

		protected void AddConfigSettings(IEnumerable<string> names, SettingsType type)
		{
			configSettings.AddRange(names.Select(name => new KeyValuePair<string, SettingsType>(name, type)));
		}

		/// <summary>
		/// Collects property names from expressions, so the names follow renames.
		/// </summary>
		protected class PropertyNames<TSettings>
		{
			private readonly List<string> names = new List<string>();

			public PropertyNames<TSettings> Property(Expression<Func<TSettings, object>> property)
			{
				var body = property.Body as UnaryExpression;
				names.Add(((MemberExpression)(body != null ? body.Operand : property.Body)).Member.Name);
				return this;
			}

			public string[] GetNames()
			{
				return names.ToArray();
			}
		}
	}
}
