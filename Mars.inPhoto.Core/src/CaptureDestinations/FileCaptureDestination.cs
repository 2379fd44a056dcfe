/*
 * Saves captures to disk through an IImageSaver created for each capture, then runs external
 * post-processing tools on the saved files. In the "both" case, the extra image is written as a
 * BMP next to the preview, named by GetResultedFileName. Both paths then go to the tools in one
 * call. A DirectoryCreateException is logged and shown to the user, while other exceptions
 * propagate.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Mars.Common;
using Mars.Common.Exceptions;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Services;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	public class FileCaptureDestination : ICaptureDestination, IService
	{
		private readonly Func<IImageSaver> imageSaverFactory;
		private readonly IMessagingService messagingService;
		private readonly IExternalToolsService externalToolsService;
		
		public FileCaptureDestination(
			Func<IImageSaver> imageSaverFactory,
			IMessagingService messagingService,
			IExternalToolsService externalToolsService)
		{
			this.imageSaverFactory = imageSaverFactory;
			this.messagingService = messagingService;
			this.externalToolsService = externalToolsService;
		}

		public void Receive(ProcessorContext context)
		{
			try
			{
				SaveCapture(context);
			}
			catch (DirectoryCreateException ex)
			{
				Log.Error(ex.ToString());
				messagingService.Error(ex.Message);
			}
		}

		private void SaveCapture(ProcessorContext context)
		{
			// One saver per Receive call, shared by whichever save action CaptureHelper picks.
			var saver = imageSaverFactory();

			CaptureHelper.Save(
				saveOriginal: () => saver
					.Save(context.Preview, context)
					.Do(file => externalToolsService.ExecutePostProcess(new[] {file})),
				saveExtra: () => context.Extra.ToMaybe()
					.Bind(image => saver.Save(image, context))
					.Do(file => externalToolsService.ExecutePostProcess(new[] {file})),
				saveBoth: () => saver.Save(context.Preview, context).Do(previewName =>
				{
					var resultedName = context.Extra.ToMaybe().Map(image =>
					{
						var name = GetResultedFileName(previewName);
						image.Save(name, ImageFormat.Bmp);
						Log.InfoFormat("Extra image saved into file '{0}'", name);
						return name;
					});
					// For example, a preview at "cap.jpg" plus an extra image gives {"cap.jpg",
					// "cap-resulted.bmp"}; with no extra image, only the preview path is passed.
					externalToolsService.ExecutePostProcess(resultedName.Match(
						some: name => new[] {previewName, name},
						none: () => new[] {previewName}));
				})
			);
		}

		/// <summary>
		/// For example, "C:\img\cap001.jpg" becomes "C:\img\cap001-resulted.bmp"; the extension is
		/// always .bmp, whatever the input had.
		/// </summary>
		internal static string GetResultedFileName(string file)
		{
			return Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "-resulted.bmp");
		}
	}
}
