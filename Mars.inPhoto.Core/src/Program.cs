/*
 * Wires the application's objects together by hand at start-up and hands them to one of two
 * bootstrappers. Most objects are wrapped in Lazy or Func, so each is built only when a
 * bootstrapper first asks for it. The command line, messenger, application information, status
 * service, profile manager and controller factory are shared by both paths; only the window path
 * adds the form, the presenter, the capture destinations and the single-instance guard.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using BackgroundCorrection;
using ImageProcessorModule;
using Mars.Common.Messaging;
using Mars.Common.Profiles;
using Mars.inPhoto.Core.Bootstrap;
using Mars.inPhoto.Core.CaptureDestinations;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Messaging;
using Mars.inPhoto.Core.Presentation;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Services;
using Mars.inPhoto.Core.UI;
using Mars.inPhoto.Voice;

namespace Mars.inPhoto.Core
{
	internal static class Program
	{
		/// <summary>
		/// Builds the program's objects by hand and runs the window's start, or with -cli the
		/// console one.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			var cmdLine = new CommandLineService(args);
			// The flag may sit anywhere in args and its case is ignored, so -CLI also selects the
			// console path; the same flag is handed on to the messenger.
			var isCli = args.Contains("-cli", StringComparer.OrdinalIgnoreCase);
			var messenger = new Lazy<IInphotoMessenger>(() => new InphotoMessenger(isCli));
			var appInfo = new ApplicationInformation();
			var status = new StatusService();
			var profiles = new ProfileManager(new BackgroundCorrectionAppSettings(), new VoiceModuleAppSettings());
			// The controller is made after the protection check, which decides the demo text.
			Func<ApplicationController> controller = () =>
			{
				// Each call builds and initialises a new controller; the console path calls it
				// once inside its application factory, and the window path once inside the
				// presenter's Lazy.
				var result = new ApplicationController(new Worker()) { StatusService = status, ImageProcessorFactory = () => new IDImageProcessorService() };
				result.Initialize();
				return result;
			};
			if (isCli)
			{
				// The console path returns here, so no form, presenter or single-instance guard is
				// ever made.
				new ConsoleBootstrapper(cmdLine, messenger, appInfo, () => new ConsoleApplication(controller(), cmdLine, profiles)).Run();
				return;
			}
			var mainForm = new Lazy<IMainForm>(() => new MainForm());
			// Nothing in this body runs until the bootstrapper reads presenter.Value, so these
			// services are built only then.
			var presenter = new Lazy<IMainFormPresenter>(() =>
			{
				var messaging = new MessagingService();
				var tools = new ExternalToolsService();
				var names = new FileNameProvider();
				return new MainFormPresenter(controller(), status, messenger.Value, profiles,
					new FileCaptureDestination(() => new ImageSaver(names), messaging, tools),
					// Captures run on the window's thread already.
					new ClipboardCaptureDestination(Scheduler.Immediate, messaging, tools),
					new TwainCaptureDestination(names, tools));
			});
			new BootstrapperOld(cmdLine, messenger, appInfo, new Lazy<SingleInstance>(() => new SingleInstance()), presenter, mainForm).Run();
		}
	}
}
