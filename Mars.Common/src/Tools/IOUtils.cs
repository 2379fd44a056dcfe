using System;
using System.IO;

namespace Mars.Common.Tools
{
	public static class IOUtils
	{
		/// <summary>
		/// A new file name in the product's temporary folder for one capture.
		/// </summary>
		public static string TempFileNameForCapture()
		{
			return Path.Combine(AppInfo.TempDir, "capture_" + Guid.NewGuid().ToString("N") + ".tmp");
		}
	}
}
