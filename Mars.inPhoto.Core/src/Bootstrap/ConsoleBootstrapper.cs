using System;
using System.Threading;
using Mars.Common;
using Mars.Common.Logging;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Protection;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Bootstrap
{
	/// <summary>
	/// The start of the program without its window (-cli), through the base's steps.
	/// </summary>
	public class ConsoleBootstrapper : BootstrapperBase
	{
		private readonly Func<ConsoleApplication> applicationFactory;

		public ConsoleBootstrapper(
			ICommandLineService<CommandLineParameters> cmdLine,
			Lazy<IInphotoMessenger> messenger,
			ApplicationInformation appInfo,
			Func<ConsoleApplication> applicationFactory)
			: base(appInfo, cmdLine, messenger)
		{
			this.applicationFactory = applicationFactory;
		}

		protected override MarsLogger StartLog()
		{
			Log.Init("MainLog");
			return CliLog.Instance;
		}

		protected override void LogHeader()
		{
			LogHeader("Product: {0} CLI v{1}, exe version {2}");
		}

		/// <summary>
		/// A running CLI makes this one exit; a running GUI is asked to shut down first.
		/// </summary>
		protected override bool CheckForRunningInstance()
		{
			if (AppInfo.Device == DeviceType.Web || messenger.Value.IsSecondaryInstance() != true)
				return true;
			if (messenger.Value.RequestIsCli())
			{
				Report(AppInfo.ProductName + " CLI is already running. Exiting.");
				return false;
			}
			Report(AppInfo.ProductName + " GUI is already running. Closing running instance...");
			messenger.Value.SendCommandLine(new CommandLineParameters { Shutdown = true });
			var timeout = DateTime.Now + TimeSpan.FromSeconds(5);
			while (DateTime.Now < timeout)
			{
				if (messenger.Value.IsSecondaryInstance() == false)
				{
					// Gives the closing instance time to release what it holds.
					Thread.Sleep(500);
					Report(AppInfo.ProductName + " GUI was successfully closed.");
					return true;
				}
			}
			Report($"Can not close {AppInfo.ProductName} GUI instance. Exiting.");
			return false;
		}

		protected override bool StartIpc()
		{
			messenger.Value.Start();
			disposables.Add(new Disposable(messenger.Value.Stop));
			return true;
		}

		/// <summary>
		/// Like the old console start, the protection result is not asked: demo mode, set by the
		/// check, puts the demo text on the picture.
		/// </summary>
		protected override bool PrepareForStart()
		{
			SetLanguage();
			ProtectionStatus.AppCode = appInfo.ProtectionCode;
			ProtectionStatus.DemoMode = true;
			GuardantCheck.Handle();
			AppInfo.SerialNumber = (ProtectionStatus.DemoMode ? "DEMO " : "") + "Guardant Key Used";
			Report(ProtectionStatus.DemoMode ? "Application copy is unregistered." : "Application copy is activated.");
			// A window closed meanwhile has saved the profile it had.
			Settings.Default.Reload();
			if (cmdLine.Parameters.Profile.IsNullOrEmpty())
				cmdLine.Parameters.Profile = Settings.Default.Profile;
			return true;
		}

		protected override void Start()
		{
			applicationFactory().Run(cmdLine.Parameters);
		}

		private void Report(string status)
		{
			log.Info(status);
			Console.WriteLine(status);
		}
	}
}
