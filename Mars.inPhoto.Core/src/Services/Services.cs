using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Properties;
using ImageFormatConverter = Mars.inPhoto.Core.CaptureDestinations.ImageFormatConverter;

namespace Mars.inPhoto.Core.Services
{
	/// <summary>
	/// Marks the program's services.
	/// </summary>
	public interface IService
	{
	}

	public interface IStatusService : IService
	{
		void Update(Func<string> message);
	}

	public interface IMessagingService : IService
	{
		/// <summary>
		/// With question, asks Yes or No and answers true for Yes.
		/// </summary>
		bool Info(string text, bool question);
		void Error(string text);
	}

	public interface IExternalToolsService : IService
	{
		void ExecutePostProcess(string[] files);
	}

	public interface IImageSaver : IService
	{
		/// <summary>
		/// The file saved, or Nothing when no file name could be had.
		/// </summary>
		Maybe<string> Save(Bitmap image, ProcessorContext context);
	}

	public interface IFileNameProvider : IService
	{
		bool GetFileName(out string fileName);
	}

	/// <summary>
	/// Logs each status line; Changed tells the window.
	/// </summary>
	public class StatusService : IStatusService
	{
		public event Action<string> Changed;

		public void Update(Func<string> message)
		{
			var text = message();
			Log.Info("Status: " + text);
			Changed?.Invoke(text);
		}
	}

	public class MessagingService : IMessagingService
	{
		public bool Info(string text, bool question)
		{
			return MessageBox.Show(text, AppInfo.ProductName, question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.Yes;
		}

		public void Error(string text)
		{
			MessageBox.Show(text, AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Runs the post-processing tool of the PostProcessTool setting on the saved files and waits
	/// for it; with none set, nothing runs.
	/// </summary>
	public class ExternalToolsService : IExternalToolsService
	{
		public void ExecutePostProcess(string[] files)
		{
			var tool = Settings.Default.PostProcessTool;
			if (string.IsNullOrEmpty(tool))
				return;
			var arguments = string.Join(" ", files.Select(f => "\"" + f + "\""));
			Log.InfoFormat("Post-processing: {0} {1}", tool, arguments);
			using (var process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false }))
				process.WaitForExit();
		}
	}

	/// <summary>
	/// Names captures by date and time in the CaptureFolder setting (else the user's Pictures
	/// folder), making the folder when needed.
	/// </summary>
	public class FileNameProvider : IFileNameProvider
	{
		public bool GetFileName(out string fileName)
		{
			var folder = Settings.Default.CaptureFolder;
			if (string.IsNullOrEmpty(folder))
				folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), AppInfo.ProductName);
			try
			{
				Directory.CreateDirectory(folder);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
			{
				throw new DirectoryCreateException(folder, ex);
			}
			fileName = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
			if (File.Exists(fileName) && !Settings.Default.OverwriteExistingImage)
			{
				Log.ErrorFormat("File already exists: {0}", fileName);
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Saves a capture under the provider's name, in the format its extension names (else JPEG),
	/// with the capture's EXIF items.
	/// </summary>
	public class ImageSaver : IImageSaver
	{
		private readonly IFileNameProvider fileNameProvider;

		public ImageSaver(IFileNameProvider fileNameProvider)
		{
			this.fileNameProvider = fileNameProvider;
		}

		public Maybe<string> Save(Bitmap image, ProcessorContext context)
		{
			string fileName;
			if (!fileNameProvider.GetFileName(out fileName))
				return Maybe<string>.Nothing;
			TagManager.ApplyTagsTo(context, image);
			image.Save(fileName, ImageFormatConverter.GetFormatInfo(Path.GetExtension(fileName))?.ImageFormat ?? ImageFormat.Jpeg);
			Log.InfoFormat("Image saved into file '{0}'", fileName);
			return fileName;
		}
	}
}
