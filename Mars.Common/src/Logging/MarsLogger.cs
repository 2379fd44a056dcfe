/*
 * Appends level-tagged, timestamped lines to Logs/<name>.log under the user data folder; each
 * level method formats its message and passes it to Write with a fixed level label.
 */
using System;
using System.IO;

namespace Mars.Common.Logging
{
	/// <summary>
	/// Writes plain text lines to one log file in the user data folder's Logs.
	/// </summary>
	public class MarsLogger
	{
		private readonly object sync = new object();
		private readonly string fileName;

		public MarsLogger(string name)
		{
			// The folder is created once, here, so Write can append without checking it;
			// CreateDirectory does nothing when the folder exists.
			fileName = Path.Combine(AppInfo.UserDataDir, "Logs", name + ".log");
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
		}

		public void Debug(string message) { Write("DEBUG", message); }
		public void DebugFormat(string format, params object[] args) { Write("DEBUG", string.Format(format, args)); }
		public void Info(string message) { Write("INFO", message); }
		public void InfoFormat(string format, params object[] args) { Write("INFO", string.Format(format, args)); }
		public void Warn(string message) { Write("WARN", message); }
		public void WarnFormat(string format, params object[] args) { Write("WARN", string.Format(format, args)); }
		public void Error(string message) { Write("ERROR", message); }
		public void ErrorFormat(string format, params object[] args) { Write("ERROR", string.Format(format, args)); }

		private void Write(string level, string message)
		{
			// Each call opens the file, appends one line and closes it; the lock keeps calls
			// through this instance from interleaving. A line holds local time to the millisecond,
			// the level and the message.
			lock (sync)
				File.AppendAllText(fileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
		}
	}
}
