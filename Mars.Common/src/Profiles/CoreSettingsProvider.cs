using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Mars.Common.Profiles
{
	/// <summary>
	/// Keeps one module's settings in one file named after the module in the user data folder.
	/// ApplicationSettingsBase serialises the values; this provider stores the serialised text.
	/// </summary>
	public class CoreSettingsProvider : SettingsProvider
	{
		private readonly string name;

		public CoreSettingsProvider(string name)
		{
			this.name = name;
		}

		public override void Initialize(string providerName, NameValueCollection config)
		{
			base.Initialize(name, config ?? new NameValueCollection());
		}

		public override string ApplicationName
		{
			get { return name; }
			set { }
		}

		private string FileName
		{
			get { return Path.Combine(AppInfo.UserDataDir, name + ".settings.xml"); }
		}

		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
		{
			var stored = File.Exists(FileName)
				? XDocument.Load(FileName).Root.Elements("setting").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
				: null;
			var values = new SettingsPropertyValueCollection();
			foreach (SettingsProperty property in collection)
			{
				var value = new SettingsPropertyValue(property);
				string text;
				if (stored != null && stored.TryGetValue(property.Name, out text))
				{
					value.SerializedValue = text;
					value.IsDirty = false;
				}
				else if (property.PropertyType != typeof(string) && "".Equals(property.DefaultValue))
				{
					// An empty default of a class means no value, as on .NET; Mono would make an instance.
					value.PropertyValue = null;
					value.IsDirty = false;
				}
				values.Add(value);
			}
			return values;
		}

		public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
		{
			var root = File.Exists(FileName) ? XDocument.Load(FileName).Root : new XElement("settings");
			foreach (SettingsPropertyValue value in collection)
			{
				var serialized = value.SerializedValue;
				var text = serialized as byte[] != null ? Convert.ToBase64String((byte[])serialized) : (string)serialized;
				root.Elements("setting").Where(e => (string)e.Attribute("name") == value.Name).Remove();
				// A value left at its default has no serialised form (Mono gives an empty one) and is
				// not stored.
				if (!string.IsNullOrEmpty(text) || (text != null && value.Property.PropertyType == typeof(string)))
					root.Add(new XElement("setting", new XAttribute("name", value.Name), text));
			}
			root.Save(FileName);
		}
	}
}
