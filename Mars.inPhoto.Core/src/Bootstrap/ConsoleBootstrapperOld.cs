/*
 * Starts the command-line variant of the application, marked obsolete, in a single Run method.
 * Unless the device type is Web, it asks the messenger whether another instance is running. An
 * existing CLI instance makes this one exit, while an existing GUI instance is sent a shutdown
 * command and given up to five seconds to close. It then sets up the working directory, exception
 * handler, visual styles and both messengers. After applying language, protection, logging and
 * profile settings, it runs the console application built by the injected factory. The finally
 * block stops the messengers and handler in the reverse of their start order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Messaging.Twain;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.Properties;
using Application = System.Windows.Forms.Application;
using File = System.IO.File;

namespace Mars.inPhoto.Core.Bootstrap
{
	[Obsolete]
	public class ConsoleBootstrapperOld : IBootstrapper
	{
		private readonly ICommandLineService<CommandLineParameters> cmdLine;
		private readonly ApplicationInformation appInfo;
		private readonly Lazy<IInphotoMessenger> messenger;
		private readonly Func<ConsoleApplication> applicationFactory;

		public ConsoleBootstrapperOld(
			ICommandLineService<CommandLineParameters> cmdLine, 
			Lazy<IInphotoMessenger> messenger,
			ApplicationInformation appInfo, 
			Func<ConsoleApplication> applicationFactory)
		{
			this.cmdLine = cmdLine;
			this.messenger = messenger;
			this.appInfo = appInfo;
			this.applicationFactory = applicationFactory;
		}

		public void Run()
		{
			appInfo.Initialize();
			StartLog();
			// IsAlreadyRunning yields a Maybe<bool>; this branch requires it to equal true, while
			// ShutdownMaster waits for it to equal false.
			if (AppInfo.Device != DeviceType.Web && IsAlreadyRunning() == true)
			{
				if (IsMasterIsCli())
				{
					var status = AppInfo.ProductName + " CLI is already running. Exiting.";
					CliLog.Instance.Error(status);
					Console.WriteLine(status);
					return;
				}

				var statusWait = AppInfo.ProductName + " GUI is already running. Closing running instance...";
				CliLog.Instance.WarnFormat(statusWait);
				Console.WriteLine(statusWait);
				// If the GUI is still running after five seconds, this instance exits rather than
				// running alongside it.
				if (!ShutdownMaster(timeoutSecs: 5))
				{
					var statusNegative = $"Can not close {AppInfo.ProductName} GUI instance. Exiting.";
					CliLog.Instance.ErrorFormat(statusNegative);
					Console.WriteLine(statusNegative);
					return;
				}

				var statusPositive = AppInfo.ProductName + " GUI was successfully closed.";
				CliLog.Instance.InfoFormat(statusPositive);
				Console.WriteLine(statusPositive);
			}
			SetCurrentDirectory();
			UnhandledExceptionsHandler.Start(appInfo.ConfigFiles);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			TwainMessenger.Instance.Start();
			messenger.Value.Start();
			try
			{
				SetLanguage();
				CheckProtection();
				LogRegistrationInfo();
				LogEnvironmentInfo();
				InitCmdLineProfile();
				// By this point InitCmdLineProfile has filled in a missing profile from the saved
				// settings.
				applicationFactory().Run(cmdLine.Parameters);
			}
			catch (Exception e)
			{
				CliLog.Instance.ErrorFormat("FATAL ERROR: {0}", e.ToString());
			}
			finally
			{
				messenger.Value.Stop();
				TwainMessenger.Instance.NotifyTwainClose();
				TwainMessenger.Instance.Stop();
				UnhandledExceptionsHandler.Stop();
			}
		}

		/// <summary>
		/// Sends a command line with Shutdown set, then polls IsAlreadyRunning until it reports
		/// false or the deadline passes. With timeoutSecs 5, the deadline is now plus five seconds.
		/// On success it waits another half second before returning true.
		/// </summary>
		private bool ShutdownMaster(int timeoutSecs)
		{
			var shutdownCmd = new CommandLineParameters {Shutdown = true};
			messenger.Value.SendCommandLine(shutdownCmd);
			var timeout = DateTime.Now + TimeSpan.FromSeconds(timeoutSecs);
			while (DateTime.Now < timeout)
			{
				if (IsAlreadyRunning() == false)
				{
					Thread.Sleep(500);
					return true;
				}
			}
			return false;
		}

		private static void StartLog()
		{
			Log.Init("MainLog");
			CliLog.Instance.InfoFormat("Started");
			CliLog.Instance.InfoFormat("Product: {0} CLI v{1}, exe version {2}",
				AppInfo.ProductName,
				AppInfo.Version,
				System.Reflection.Assembly.GetEntryAssembly().GetName().Version);
		}

		private static void LogRegistrationInfo()
		{
			var registrationStatus = ProtectionStatus.DemoMode ? "Application copy is unregistered." : "Application copy is activated.";
			CliLog.Instance.Info(registrationStatus);
			Console.WriteLine(registrationStatus);
		}

		private static void LogEnvironmentInfo()
		{
			var bitness = Environment.Is64BitOperatingSystem ? "x64" : "x32";
			CliLog.Instance.InfoFormat("OS: {0} - {1}", Environment.OSVersion, bitness);
			CliLog.Instance.InfoFormat("Locale: {0} ({1})", System.Globalization.CultureInfo.InstalledUICulture.EnglishName, System.Globalization.CultureInfo.InstalledUICulture);
		}

		private static void SetLanguage()
		{
			Languages.LoadList();
			var localizations = string.Join(", ", Languages.GetList().Select(a => a.ToString()));
			CliLog.Instance.InfoFormat("Localizations found: {0}", localizations);

			var selectedLang = Settings.Default.Language;
			if (string.IsNullOrEmpty(selectedLang))
			{
				using (var key = AppInfo.OpenAppRegKey())
				{
					var registryLanguage = key.GetValue("Language") as string;
					selectedLang = string.IsNullOrWhiteSpace(registryLanguage)
						? "en"
						: registryLanguage;
				}
			}
			Languages.SelectedId = selectedLang;
		}

		/// <summary>
		/// DemoMode is set to true before the check, so it stays in demo mode unless the check
		/// clears it. In demo mode, the serial number text gets a "DEMO " prefix.
		/// </summary>
		private bool CheckProtection()
		{
			ProtectionStatus.AppCode = appInfo.ProtectionCode;
			ProtectionStatus.DemoMode = true;
			var result = GuardantCheck.Handle();
			AppInfo.SerialNumber = ProtectionStatus.DemoMode ? "DEMO " : "";
			AppInfo.SerialNumber += "Guardant Key Used";
			return result;
		}

		private static void SetCurrentDirectory()
		{
			System.IO.Directory.SetCurrentDirectory(Application.StartupPath);
		}

		private void InitCmdLineProfile()
		{
			// The saved profile is used only when the command line gives none, so a profile on the
			// command line always wins.
			if (!Settings.Default.Profile.IsNullOrEmpty() && cmdLine.Parameters.Profile.IsNullOrEmpty())
			{
				cmdLine.Parameters.Profile = Settings.Default.Profile;
			}
		}

		private Maybe<bool> IsAlreadyRunning()
		{
			return messenger.Value.IsSecondaryInstance();
		}

		private bool IsMasterIsCli()
		{
			return messenger.Value.RequestIsCli();
		}
	}
}
