using System;
using System.Linq;
using System.Reactive.Linq;
using Mars.Common.Logging;
using Mars.inPhoto.Core.Cli;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core
{
	/// <summary>
	/// The program without its window (-cli): takes one picture with the first camera and saves
	/// it, processed, to the -saveas path.
	/// </summary>
	public class ConsoleApplication
	{
		private readonly ApplicationController controller;
		private readonly ICommandLineService<CommandLineParameters> cmdLine;

		public ConsoleApplication(ApplicationController controller, ICommandLineService<CommandLineParameters> cmdLine)
		{
			this.controller = controller;
			this.cmdLine = cmdLine;
		}

		public void Run(CommandLineParameters parameters)
		{
			string path;
			if (parameters.SaveAs == null || !SaveAs.GetPath(cmdLine, out path))
			{
				Console.WriteLine("Nothing to do: give -saveas PATH of a file that does not exist.");
				return;
			}
			var started = controller.PreviewStarted.FirstAsync().Replay();
			using (started.Connect())
			{
				controller.ConnectCamera(controller.FindCameras().First());
				started.Timeout(TimeSpan.FromSeconds(10)).Wait();
			}
			var saved = controller.CaptureImage(new SaveAsDestination(path));
			controller.Stop();
			Console.WriteLine(saved ? "Saved " + path : "Capture cancelled");
			CliLog.Instance.InfoFormat("Capture to {0}: {1}", path, saved);
		}

		private class SaveAsDestination : ICaptureDestination
		{
			private readonly string path;

			public SaveAsDestination(string path)
			{
				this.path = path;
			}

			public void Receive(ProcessorContext context)
			{
				context.Preview.Save(path);
			}
		}
	}
}
