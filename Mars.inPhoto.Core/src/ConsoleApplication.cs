/*
 * Runs one capture without the window. It loads the named profile, checks the -saveas path,
 * connects the first camera and waits for its preview, then captures into a file destination. That
 * destination's file name provider hands over the -saveas path and records whether it did, and the
 * printed result needs both that record and the controller's answer.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Profiles;
using Mars.inPhoto.Core.CaptureDestinations;
using Mars.inPhoto.Core.Cli;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Services;

namespace Mars.inPhoto.Core
{
	/// <summary>
	/// The program without its window (-cli): loads the profile given, takes one picture with the
	/// first camera and saves it, processed, to the -saveas path.
	/// </summary>
	public class ConsoleApplication
	{
		private readonly ApplicationController controller;
		private readonly ICommandLineService<CommandLineParameters> cmdLine;
		private readonly ProfileManager profiles;

		public ConsoleApplication(ApplicationController controller, ICommandLineService<CommandLineParameters> cmdLine, ProfileManager profiles)
		{
			this.controller = controller;
			this.cmdLine = cmdLine;
			this.profiles = profiles;
		}

		public void Run(CommandLineParameters parameters)
		{
			if (!parameters.Profile.IsNullOrEmpty())
			{
				profiles.Load(parameters.Profile);
				controller.ApplyBackgroundProcessingSettings();
			}
			string path;
			// The path is checked here to stop early, and again when the saver asks for a name,
			// since the file may appear in between; a refusal here is reported as an existing
			// file.
			if (parameters.SaveAs == null || !SaveAs.GetPath(cmdLine, out path))
			{
				Console.WriteLine(parameters.SaveAs == null
					? "Nothing to do: give -saveas PATH."
					: "Can not save processed image. File already exists: " + parameters.SaveAs);
				return;
			}
			// Replay is connected before the camera, so a PreviewStarted raised while
			// ConnectCamera runs is kept for the wait below; after 10 seconds without it, Timeout
			// makes Wait throw.
			var started = controller.PreviewStarted.FirstAsync().Replay();
			using (started.Connect())
			{
				controller.ConnectCamera(controller.FindCameras().First());
				started.Timeout(TimeSpan.FromSeconds(10)).Wait();
			}
			var fileName = new SaveAsFileNameProvider(cmdLine);
			var destination = new FileCaptureDestination(() => new ImageSaver(fileName), new MessagingService(), new ExternalToolsService());
			// Given stays false when the saver never asked for a name or GetPath refused it at
			// save time.
			var saved = controller.CaptureImage(destination) && fileName.Given;
			controller.Stop();
			Console.WriteLine(saved ? "Saved " + path : "Not saved: the capture was cancelled or the file appeared meanwhile.");
			CliLog.Instance.InfoFormat("Capture to {0}: {1}", path, saved);
		}

		/// <summary>
		/// Gives the image saver the -saveas path.
		/// </summary>
		private class SaveAsFileNameProvider : IFileNameProvider
		{
			private readonly ICommandLineService<CommandLineParameters> cmdLine;

			public SaveAsFileNameProvider(ICommandLineService<CommandLineParameters> cmdLine)
			{
				this.cmdLine = cmdLine;
			}

			public bool Given { get; private set; }

			public bool GetFileName(out string fileName)
			{
				return Given = SaveAs.GetPath(cmdLine, out fileName);
			}
		}
	}
}
