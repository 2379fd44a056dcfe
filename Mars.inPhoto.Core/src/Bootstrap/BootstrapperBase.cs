/*
 * Runs the application start-up sequence shared by concrete bootstrappers. Run initializes
 * application information and the log, then calls the steps in a fixed order: header,
 * single-instance check, GUI setup, IPC, TWAIN messenger, preparation and Start. Helpers that
 * start a resource register its shutdown action in the shared disposables collection, and Cleanup
 * runs them all at once. Exceptions from PrepareForStart or Start are logged as fatal instead of
 * propagating.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JetBrains.Annotations;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Messaging.Twain;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Bootstrap
{
	public abstract class BootstrapperBase : IBootstrapper
	{
		protected readonly ApplicationInformation appInfo;
		protected readonly ICommandLineService<CommandLineParameters> cmdLine;
		protected readonly Lazy<IInphotoMessenger> messenger;

		/// <summary>
		/// Stays null until Run assigns it from StartLog, so LogHeader, CheckGac and SetLanguage
		/// may only be used after that point.
		/// </summary>
		protected MarsLogger log;

		[NotNull]
		protected abstract MarsLogger StartLog();
		protected abstract void LogHeader();
		protected abstract bool CheckForRunningInstance();
		protected abstract bool StartIpc();
		protected abstract bool PrepareForStart();
		protected abstract void Start();

		/// <summary>
		/// Holds the shutdown actions registered by InitGui and StartTwainMessenger; disposing it
		/// runs every one of them.
		/// </summary>
		protected readonly AggregatedDisposable disposables = new AggregatedDisposable();

		protected BootstrapperBase(
			ApplicationInformation appInfo, 
			ICommandLineService<CommandLineParameters> cmdLine,
			Lazy<IInphotoMessenger> messenger)
		{
			this.appInfo = appInfo;
			this.cmdLine = cmdLine;
			this.messenger = messenger;
		}

		public void Run()
		{
			appInfo.Initialize();
			log = StartLog();

			LogHeader();
			// Returning here happens before anything is registered in disposables, so there is
			// nothing to clean up.
			if (!CheckForRunningInstance())
			{
				return;
			}
			InitGui();
			// InitGui registers its cleanup before IPC starts, so a false return here cleans up too.
			if (!StartIpc())
			{
				Cleanup();
				return;
			}
			StartTwainMessenger();
			try
			{
				// A false result skips Start, but the finally block still runs Cleanup.
				if (!PrepareForStart()) return;

				Start();
			}
			catch (Exception e)
			{
				log.ErrorFormat("FATAL ERROR: {0}", e.ToString());
			}
			finally
			{
				Cleanup();
			}
		}

		protected void LogHeader(string productInfoFormat)
		{
			log.Started(productInfoFormat);
			log.LogEnvironmentInfo();
		}

		protected void InitGui()
		{
			SetCurrentDirectory();
			UnhandledExceptionsHandler.Start(appInfo.ConfigFiles);
			disposables.Add(new Disposable(UnhandledExceptionsHandler.Stop));
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
		}

		private static void SetCurrentDirectory()
		{
			Directory.SetCurrentDirectory(Application.StartupPath);
		}

		protected void StartTwainMessenger()
		{
			// CheckGac only logs what it finds, so a missing adapter does not stop the messenger
			// from starting.
			CheckGac();
			TwainMessenger.Instance.Start();
			// The registered action tells TWAIN clients about the close before stopping the
			// messenger.
			disposables.Add(new Disposable(() =>
			{
				TwainMessenger.Instance.NotifyTwainClose();
				TwainMessenger.Instance.Stop();
			}));
		}

		protected void CheckGac()
		{
			try
			{
				var found = GacCheck.IsTwainAdapterInstalled().ToList();
				if (found.Any())
				{
					var message = new StringBuilder("TWAIN adapter(s) found in the GAC:")
						.AppendLine();
					foreach (var module in found)
					{
						message.AppendLine("\t" + module);
					}
					log.Info(message.ToString());
				}
				else
				{
					log.Warn("TWAIN adapter NOT found in the GAC");
				}
			}
			catch (Exception ex)
			{
				log.Warn(string.Format("Cannot enumerate TWAIN adapters in the GAC: {0}", ex));
			}
		}

		protected void SetLanguage()
		{
			Languages.LoadList();
			var localizations = string.Join(", ", Languages.GetList().Select(a => a.ToString()));
			log.InfoFormat("Localizations found: {0}", localizations);

			// The language comes from the user setting, then the registry "Language" value, then
			// "en". For example, an empty setting and a whitespace-only registry value give "en".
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

		private void Cleanup()
		{
			disposables.Dispose();
		}
	}
}
