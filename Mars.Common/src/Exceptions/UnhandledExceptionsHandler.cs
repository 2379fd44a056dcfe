/*
 * Logs exceptions that nothing catches. Start records the settings file list and attaches handlers
 * to the domain's event and the WinForms thread's event, and Stop detaches them. Only the UI
 * thread handler names the settings files.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Mars.Common.Logging;

namespace Mars.Common.Exceptions
{
	/// <summary>
	/// Logs the exceptions that nothing catches, of the domain and of the WinForms thread.
	/// </summary>
	public static class UnhandledExceptionsHandler
	{
		private static string[] files = new string[0];

		public static void Start(string[] configFiles)
		{
			// A null list becomes empty, so string.Join in the UI thread handler always has an
			// array to join.
			files = configFiles ?? new string[0];
			AppDomain.CurrentDomain.UnhandledException += OnDomainException;
			Application.ThreadException += OnThreadException;
		}

		public static void Stop()
		{
			AppDomain.CurrentDomain.UnhandledException -= OnDomainException;
			Application.ThreadException -= OnThreadException;
		}

		private static void OnDomainException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.ErrorFormat("Unhandled exception: {0}", e.ExceptionObject);
		}

		private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Log.ErrorFormat("Unhandled exception on the UI thread: {0}\n\tSettings files: {1}", e.Exception, string.Join(", ", files));
		}
	}
}
