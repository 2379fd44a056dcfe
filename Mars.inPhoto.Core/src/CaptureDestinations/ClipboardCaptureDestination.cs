/*
 * Places captured images on the clipboard. Receive lets CaptureHelper choose the preview, the
 * extra image or both. For both, the preview goes first, and the user is asked before the extra
 * image replaces it. SendToClipboard passes each image through a temporary BMP so that external
 * post-processing tools can change it, reloads the result for the clipboard and then deletes the
 * file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Concurrency;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Properties;
using Mars.inPhoto.Core.Services;
using Size = System.Drawing.Size;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	public class ClipboardCaptureDestination : ICaptureDestination, IService
	{
		private readonly System.Reactive.Concurrency.IScheduler scheduler;
		private readonly IMessagingService messaging;
		private readonly IExternalToolsService externalToolsService;

		public ClipboardCaptureDestination(
			System.Reactive.Concurrency.IScheduler scheduler, 
			IMessagingService messaging,
			IExternalToolsService externalToolsService)
		{
			this.scheduler = scheduler;
			this.messaging = messaging;
			this.externalToolsService = externalToolsService;
		}

		public void Receive(ProcessorContext context)
		{
			CaptureHelper.Save(
				saveOriginal: () => SendToClipboard(context.Preview),
				saveExtra: () => context.Extra.ToMaybe().Do(SendToClipboard),
				saveBoth: () =>
				{
					SendToClipboard(context.Preview);
					if (messaging.Info(Resources.ClipboardCaptureDestination_PasteOriginalImage, true))
					{
						context.Extra.ToMaybe().Do(SendToClipboard);
					}
				});
		}

		public void SendToClipboard(Image image)
		{
			var fileName = IOUtils.TempFileNameForCapture();
			fileName = Path.ChangeExtension(fileName, ".bmp");
			image.Save(fileName, ImageFormat.Bmp);
			Log.InfoFormat("Temporary image saved into file '{0}' for Clipboard external actions processing", fileName);
			externalToolsService.ExecutePostProcess(new []{fileName});
			// The loaded Bitmap keeps its file open until disposed, which is why the delete comes
			// after this using block.
			using (var processedImage = new Bitmap(fileName))
			{
				Log.InfoFormat("Temporary image open from file for Clipboard");
				// Clipboard access is marshalled to the scheduler and awaited. The clipboard gets its
				// own copy, since Mono's keeps the image and reads it only when asked.
				scheduler.ScheduleAndWait(() => Clipboard.SetImage(new Bitmap(processedImage)));
			}
			// A failed delete only logs a warning, so the clipboard copy still counts as done.
			try
			{
				File.Delete(fileName);
			}
			catch (Exception ex)
			{
				Log.WarnFormat("Could not delete temporary image file '{0}': {1}", fileName, ex.Message);
			}
		}
	}
}
