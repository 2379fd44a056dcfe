using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Mars.Common;
using Mars.Common.Logging;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Messaging.Twain
{
	/// <summary>
	/// Tells the TWAIN data source, which listens on 127.0.0.1 at the TwainPort setting, about
	/// transfers and the program's close: one line a notification.
	/// </summary>
	public class TwainMessenger
	{
		public static readonly TwainMessenger Instance = new TwainMessenger();

		private bool started;

		private TwainMessenger()
		{
		}

		public void Start()
		{
			started = true;
		}

		public void Stop()
		{
			started = false;
		}

		/// <summary>
		/// Names the newest transfer file in the temporary folder.
		/// </summary>
		public void NotifyTwainTransfer()
		{
			var file = new DirectoryInfo(AppInfo.TempDir).GetFiles("twain_*").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
			Notify("TRANSFER\t" + file?.FullName);
		}

		public void NotifyTwainClose()
		{
			Notify("CLOSE");
		}

		private void Notify(string message)
		{
			if (!started)
				return;
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, Settings.Default.TwainPort);
					using (var writer = new StreamWriter(client.GetStream()))
						writer.WriteLine(message);
				}
				Log.InfoFormat("TWAIN notified: {0}", message);
			}
			catch (SocketException ex)
			{
				Log.WarnFormat("No TWAIN data source to notify ({0}): {1}", message, ex.Message);
			}
		}
	}

	public static class GacCheck
	{
		/// <summary>
		/// The TWAIN adapter assemblies in the global assembly cache.
		/// </summary>
		public static IEnumerable<string> IsTwainAdapterInstalled()
		{
			var gac = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location)), "gac");
			return Directory.Exists(gac)
				? Directory.GetDirectories(gac).Select(Path.GetFileName).Where(n => n.IndexOf("twain", StringComparison.OrdinalIgnoreCase) >= 0)
				: Enumerable.Empty<string>();
		}
	}
}
