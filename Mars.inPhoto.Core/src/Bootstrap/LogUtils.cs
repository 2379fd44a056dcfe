/*
 * Adds extension methods that write the standard start-up lines to a MarsLogger. Started logs a
 * start marker and a product line; LogEnvironmentInfo logs OS, bitness, UI locale, user and
 * process id.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Mars.Common;
using Mars.Common.Logging;

namespace Mars.inPhoto.Core.Bootstrap
{
	public static class LogUtils
	{
		public static void Started(this MarsLogger log, string productInfoFormat)
		{
			log.InfoFormat("Started");
			// The format receives three arguments: {0} is the product name, {1} the application
			// version and {2} the entry assembly version.
			log.InfoFormat(productInfoFormat,
				AppInfo.ProductName,
				AppInfo.Version,
				System.Reflection.Assembly.GetEntryAssembly().GetName().Version);
		}

		public static void LogEnvironmentInfo(this MarsLogger log)
		{
			// Bitness reports the operating system, not the current process.
			var bitness = Environment.Is64BitOperatingSystem ? "x64" : "x32";
			log.InfoFormat("OS: {0} - {1}", Environment.OSVersion, bitness);
			log.InfoFormat("Locale: {0} ({1})", CultureInfo.InstalledUICulture.EnglishName, CultureInfo.InstalledUICulture);
			log.InfoFormat("User: {0}/{1}", Environment.UserDomainName, Environment.UserName);
			log.InfoFormat("ProcessId: {0}", Process.GetCurrentProcess().Id);
		}
	}
}
