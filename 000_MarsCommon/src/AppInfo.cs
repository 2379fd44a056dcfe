using System;
using System.IO;

namespace Mars.Common
{
	/// <summary>
	/// Facts about the running product and the folders it keeps its data in.
	/// </summary>
	public static class AppInfo
	{
		public static string ProductName
		{
			get { return "inPhoto"; }
		}

		/// <summary>
		/// The product's folder under the user's application data folder, made on first use.
		/// </summary>
		public static string UserDataDir
		{
			get { return EnsureDir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName)); }
		}

		private static string EnsureDir(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
