/*
 * Returns the command-line SaveAs path and whether it may be used. An existing file is refused,
 * with an error logged, unless overwriting is enabled.
 */
using System.IO;
using Mars.Common.Logging;
using Mars.inPhoto.Core.CommandLine;
using Mars.inPhoto.Core.Properties;

namespace Mars.inPhoto.Core.Cli
{
	public class SaveAs
	{
		public static bool GetPath(ICommandLineService<CommandLineParameters> commandLine, out string filePath)
		{
			// A null or empty path passes, since File.Exists returns false for it.
			filePath = commandLine.Parameters.SaveAs;
			if (!Settings.Default.OverwriteExistingImage && File.Exists(filePath))
			{
				Log.ErrorFormat("Can not save processed image. File already exists: {0}", filePath);
				return false;
			}
			return true;
		}
	}
}
