/*
 * Forwards every level's calls to one shared MarsLogger, which is created on first use under the
 * name MainLog unless Init has set one before.
 */
namespace Mars.Common.Logging
{
	/// <summary>
	/// The program's main log. Lines logged before Init go to "MainLog".
	/// </summary>
	public static class Log
	{
		private static MarsLogger logger;

		private static MarsLogger Logger
		{
			get { return logger ?? (logger = new MarsLogger("MainLog")); }
		}

		public static void Init(string name)
		{
			// Replaces any logger already made, so later lines go to the file of the new name
			// while earlier lines stay in the old file.
			logger = new MarsLogger(name);
		}

		public static void Debug(string message) { Logger.Debug(message); }
		public static void DebugFormat(string format, params object[] args) { Logger.DebugFormat(format, args); }
		public static void Info(string message) { Logger.Info(message); }
		public static void InfoFormat(string format, params object[] args) { Logger.InfoFormat(format, args); }
		public static void Warn(string message) { Logger.Warn(message); }
		public static void WarnFormat(string format, params object[] args) { Logger.WarnFormat(format, args); }
		public static void Error(string message) { Logger.Error(message); }
		public static void ErrorFormat(string format, params object[] args) { Logger.ErrorFormat(format, args); }
	}
}
