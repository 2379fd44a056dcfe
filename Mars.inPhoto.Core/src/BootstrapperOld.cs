/*
 * Starts the desktop application, or hands its command line to an instance that is already
 * running. It logs startup, probes over HTTP, then asks the messenger whether another instance
 * exists, and if so forwards the command line and exits. Otherwise this process starts the
 * messenger, the TWAIN messenger and the HTTP server, selects the language, runs the protection
 * check and shows the main form through Application.Run. The finally block stops those services
 * once the form closes or startup ends early. The presenter and form are Lazy, so a secondary
 * instance returns before either is built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.Common.Messaging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Messaging.Twain;
using Mars.inPhoto.Core.Presentation;
using Mars.inPhoto.Core.Properties;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.UI;

namespace Mars.inPhoto.Core
{
	public class BootstrapperOld : IBootstrapper
	{
		private readonly ICommandLineService<CommandLineParameters> cmdLine;
		private readonly ApplicationInformation appInfo;

		private readonly Lazy<SingleInstance> singleInstance;
		private readonly Lazy<IMainFormPresenter> presenter;
		private readonly Lazy<IMainForm> mainForm;
		private readonly Lazy<IInphotoMessenger> messenger;
		private ServerHttp serverHttp;

		public BootstrapperOld(
			ICommandLineService<CommandLineParameters> cmdLine,
			Lazy<IInphotoMessenger> messenger,
			ApplicationInformation appInfo,
			Lazy<SingleInstance> singleInstance,
			Lazy<IMainFormPresenter> presenter,
			Lazy<IMainForm> mainForm)
		{
			this.cmdLine = cmdLine;
			this.messenger = messenger;
			this.appInfo = appInfo;
			this.singleInstance = singleInstance;
			this.presenter = presenter;
			this.mainForm = mainForm;
		}

		public void Run()
		{
			appInfo.Initialize();
			StartLog();

			try
			{
				// The HTTP probe is only logged and never affects the decision. Any failure here,
				// including in logging, is swallowed.
				var httpResult = IsAlreadyRunningHttp();
				if (httpResult.HasValue)
				{
					Log.Info($"Master instance found via HTTP: {httpResult.Value}");
					SlaveLog.Instance.Info($"Master instance found via HTTP: {httpResult.Value}");
				}
				else
				{
					Log.Info("Cann't find master instance via HTTP due to error");
					SlaveLog.Instance.Info("Cann't find master instance via HTTP due to error");
				}
			}
			catch {}

			// The decision comes from IsAlreadyRunning. A secondary instance forwards its command
			// line with Activate true and returns before any service starts.
			if (IsAlreadyRunning() == true)
			{
				SendCommandsToRunningInstance(true);
				return;
			}

			// Points the current directory at the executable's folder so that relative paths
			// resolve there.
			SetCurrentDirectory();
			UnhandledExceptionsHandler.Start(appInfo.ConfigFiles);

			//this must run on the main thread
			Application.EnableVisualStyles();
			// WinForms requires SetCompatibleTextRenderingDefault to be called before the first
			// window is created, otherwise it throws.
			Application.SetCompatibleTextRenderingDefault(false);

			try
			{
				messenger.Value.Start();
			}
			catch (Exception ex)
			{
				// A failed start may mean another instance is starting at the same moment, so the
				// check is repeated after a 3 second pause. If no master appears, startup
				// continues past the exception.
				Thread.Sleep(3000);

				if (IsAlreadyRunning() == true)
				{
					// concurrent start handles here
					string message = "WARNING: Concurrent start detected. Sending cmd line to master and exiting." + Environment.NewLine
						+ "\tCommand line: (" + cmdLine.CommandLine + ")" + Environment.NewLine
						+ "\tException: " + ex.ToString();

					SlaveLog.Instance.Warn(message);
					SendWarningToRunningInstance(message);
					SendCommandsToRunningInstance(true);
					return;
				}
			}

			CheckGac();
			TwainMessenger.Instance.Start();

			try
			{
				// A failed HTTP server start is only logged. serverHttp stays null if the
				// constructor throws, which is why finally uses a null-conditional call.
				serverHttp = new ServerHttp();
				serverHttp.Start();
			}
			catch (Exception ex)
			{
				Log.Error($"Cann't start http server: {ex}");
			}

			try
			{
				SetLanguage();

				// Run continues only when CheckProtection returns true. Returning here still runs
				// the finally block.
				if (!CheckProtection())
					return;

				presenter.Value.SetMainForm(mainForm.Value);
				InitCmdLineProfile();
				// This instance passes its own command line through the messenger, with Activate
				// false.
				SendCommandsToRunningInstance(false);

				Application.Run((Form)mainForm.Value);
			}
			catch (Exception fatal)
			{
				Log.ErrorFormat("FATAL ERROR: {0}", fatal.ToString());
			}
			finally
			{
				messenger.Value.Stop();
				TwainMessenger.Instance.NotifyTwainClose();
				TwainMessenger.Instance.Stop();
				UnhandledExceptionsHandler.Stop();
				serverHttp?.Stop();
			}
		}

		private void StartLog()
		{
			// The log is initialised before the environment summary is written to it.
			Log.Init("MainLog");

			Log.InfoFormat("Started");
			Log.InfoFormat("Product: {0} v{1}, exe version {2}", AppInfo.ProductName, AppInfo.Version, Assembly.GetEntryAssembly().GetName().Version.ToString());
			var bits = Environment.Is64BitOperatingSystem ? "x64" : "x86";
			var windowsCaption = OSVersionUtils.GetOsCaption();
			Log.InfoFormat("OS: {0} - {1} ({2})", windowsCaption, bits, Environment.OSVersion.ToString());
			Log.InfoFormat("Locale: {0} ({1})", AppInfo.SystemUICulture.EnglishName, AppInfo.SystemUICulture);
			Log.InfoFormat("User: {0}/{1}", Environment.UserDomainName, Environment.UserName);
			Log.InfoFormat("ProcessId: {0}", Process.GetCurrentProcess().Id);
		}

		private static void SetLanguage()
		{
			Languages.LoadList();

			string availableLanguages = string.Join(", ", Languages.GetList().Select(a => a.ToString()));
			Log.InfoFormat("Localizations found: {0}", availableLanguages);

			// The language comes from settings first, then from the Language registry value, and
			// defaults to en. A blank registry value counts as missing.
			string language = Settings.Default.Language;
			if (string.IsNullOrEmpty(language))
			{
				using (var inPhotoRegKey = AppInfo.OpenAppRegKey())
				{
					var savedValue = inPhotoRegKey.GetValue("Language") as string;
					language = string.IsNullOrWhiteSpace(savedValue) ? "en" : savedValue;
				}
			}

			Languages.SelectedId = language;
		}

		private bool CheckProtection()
		{
			ProtectionStatus.AppCode = appInfo.ProtectionCode;
			// DemoMode is set true before GuardantCheck.Handle and read again afterwards.
			// SerialNumber becomes "DEMO Guardant Key Used" if the flag is still set, and
			// "Guardant Key Used" otherwise.
			ProtectionStatus.DemoMode = true;

			bool shouldExit = GuardantCheck.Handle();
			AppInfo.SerialNumber = ProtectionStatus.DemoMode ? "DEMO " : "";
			AppInfo.SerialNumber += "Guardant Key Used";

			return shouldExit;
		}

		private static void CheckGac()
		{
			try
			{
				// Only logs whether TWAIN adapters are found in the GAC. A failed enumeration is
				// logged as a warning and startup goes on.
				var gacItems = GacCheck.IsTwainAdapterInstalled().ToList();
				if (gacItems.Any())
				{
					var message = new StringBuilder("TWAIN adapter(s) found in the GAC:").AppendLine();
					foreach (var gacItem in gacItems)
					{
						message.AppendLine("\t" + gacItem);
					}

					Log.Info(message.ToString());
				}
				else
				{
					Log.Warn("TWAIN adapter NOT found in the GAC");
				}
			}
			catch (Exception ex)
			{
				Log.Warn($"Cannot enumerate TWAIN adapters in the GAC: {ex}");
			}
		}

		private static void SetCurrentDirectory()
		{
			Directory.SetCurrentDirectory(Application.StartupPath);
		}

		private void InitCmdLineProfile()
		{
			// A profile given on the command line wins. The saved profile fills in only when the
			// command line has none, and nothing changes when no profile is saved.
			if (Settings.Default.Profile.IsNullOrEmpty())
				return;

			if (cmdLine.Parameters.Profile.IsNullOrEmpty())
				cmdLine.Parameters.Profile = Settings.Default.Profile;
		}

		private Maybe<bool> IsAlreadyRunningHttp()
		{
			SlaveLog.Instance.Info("Checking for master instance (HTTP)...");

			var client = new ClientHttp();
			try
			{
				// Any exception becomes Maybe Nothing, which Run logs as not found due to an
				// error.
				return client.IsServerRunning();
			}
			catch (Exception ex)
			{
				SlaveLog.Instance.Error($"ERROR (HTTP): {ex}");
			}

			return Maybe<bool>.Nothing;
		}

		private Maybe<bool> IsAlreadyRunning()
		{
			SlaveLog.Instance.Info("Checking for master instance...");

			try
			{
				// The mutex answer is only logged. The returned result comes from the messenger.
				SlaveLog.Instance.Info($"Mutex says: master instance found - {!singleInstance.Value.IsFirstInstance}");
			}
			catch (Exception ex)
			{
				SlaveLog.Instance.Error($"ERROR: {ex}");
			}

			return messenger.Value.IsSecondaryInstance();
		}

		private void SendCommandsToRunningInstance(bool activate)
		{
			// Activate is written into the shared parameters object before it is sent.
			cmdLine.Parameters.Activate = activate;
			messenger.Value.SendCommandLine(cmdLine.Parameters);
		}

		private void SendWarningToRunningInstance(string message)
		{
			messenger.Value.SendLogMessage(message);
		}
	}
}
