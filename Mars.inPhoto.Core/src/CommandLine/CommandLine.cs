using System;
using System.Collections.Generic;
using System.Linq;

namespace Mars.inPhoto.Core.CommandLine
{
	public interface ICommandLineService<T>
	{
		T Parameters { get; }

		/// <summary>
		/// The command line as it was given.
		/// </summary>
		string CommandLine { get; }
	}

	/// <summary>
	/// The options of the program's command line: -profile NAME, -saveas PATH, -shutdown, and
	/// -activate, which only instances send each other.
	/// </summary>
	public class CommandLineParameters
	{
		public bool Shutdown { get; set; }
		public string Profile { get; set; }
		public bool Activate { get; set; }
		public string SaveAs { get; set; }

		public static CommandLineParameters Parse(IList<string> args)
		{
			var result = new CommandLineParameters();
			for (var i = 0; i < args.Count; i++)
			{
				var value = i + 1 < args.Count ? args[i + 1] : null;
				switch (args[i].ToLowerInvariant())
				{
					case "-shutdown": result.Shutdown = true; break;
					case "-activate": result.Activate = true; break;
					case "-profile": result.Profile = value; i++; break;
					case "-saveas": result.SaveAs = value; i++; break;
				}
			}
			return result;
		}

		public string[] ToArguments()
		{
			var args = new List<string>();
			if (Shutdown) args.Add("-shutdown");
			if (Activate) args.Add("-activate");
			if (Profile != null) args.AddRange(new[] { "-profile", Profile });
			if (SaveAs != null) args.AddRange(new[] { "-saveas", SaveAs });
			return args.ToArray();
		}
	}

	/// <summary>
	/// The program's own command line.
	/// </summary>
	public class CommandLineService : ICommandLineService<CommandLineParameters>
	{
		public CommandLineService(string[] args)
		{
			Parameters = CommandLineParameters.Parse(args);
			CommandLine = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
		}

		public CommandLineParameters Parameters { get; private set; }
		public string CommandLine { get; private set; }
	}
}
