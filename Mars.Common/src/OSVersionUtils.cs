using System;
using System.IO;
using System.Linq;

namespace Mars.Common
{
	public static class OSVersionUtils
	{
		/// <summary>
		/// The system's name as it calls itself (os-release on Linux), else the OS version.
		/// </summary>
		public static string GetOsCaption()
		{
			const string osRelease = "/etc/os-release";
			var name = File.Exists(osRelease)
				? File.ReadAllLines(osRelease).FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))
				: null;
			return name != null ? name.Substring("PRETTY_NAME=".Length).Trim('"') : Environment.OSVersion.VersionString;
		}
	}
}
