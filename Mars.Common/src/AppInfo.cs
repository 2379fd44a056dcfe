using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Mars.Common
{
	public enum DeviceType
	{
		Desktop,
		Web
	}

	/// <summary>
	/// Facts about the running product and the folders it keeps its data in.
	/// </summary>
	public static class AppInfo
	{
		static AppInfo()
		{
			Device = DeviceType.Desktop;
		}

		public static string ProductName
		{
			get { return "inPhoto"; }
		}

		public static string Version
		{
			get { return (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version.ToString(); }
		}

		public static string SerialNumber { get; set; }

		public static DeviceType Device { get; set; }

		public static CultureInfo SystemUICulture
		{
			get { return CultureInfo.InstalledUICulture; }
		}

		/// <summary>
		/// The product's folder under the user's application data folder, made on first use.
		/// </summary>
		public static string UserDataDir
		{
			get { return EnsureDir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName)); }
		}

		/// <summary>
		/// The product's folder in the system's temporary folder, made on first use.
		/// </summary>
		public static string TempDir
		{
			get { return EnsureDir(Path.Combine(Path.GetTempPath(), ProductName)); }
		}

		/// <summary>
		/// The product's key in the user's registry (Mono keeps an emulated registry).
		/// </summary>
		public static RegistryKey OpenAppRegKey()
		{
			return Registry.CurrentUser.CreateSubKey(@"Software\Mars\" + ProductName);
		}

		private static string EnsureDir(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
