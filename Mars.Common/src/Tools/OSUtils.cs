using System;
using System.Diagnostics;

namespace Mars.Common.Tools
{
	public static class OSUtils
	{
		/// <summary>
		/// Windows has text-to-speech from Vista on; elsewhere the speech stand-in serves.
		/// </summary>
		public static bool IsTtsSupportedByOS()
		{
			return Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major >= 6;
		}

		/// <summary>
		/// Opens the control panel's speech page.
		/// </summary>
		public static void OpenSapiCpl()
		{
			Process.Start(new ProcessStartInfo("control", "speech") { UseShellExecute = false });
		}
	}
}
