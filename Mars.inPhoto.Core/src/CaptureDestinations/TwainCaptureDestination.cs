/*
 * Sends captured images to the TWAIN client. Receive uses CaptureHelper to pick the preview, the
 * extra image or both. Each picked image is saved to a temporary BMP, post-processed by external
 * tools, reloaded, tagged, written for transfer and deleted, and then the TWAIN side is notified.
 * With TwainBackup on, the image is also saved under a name from IFileNameProvider. The public
 * static SendToTwain overloads skip post-processing and tags.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mars.Common;
using Mars.Common.Logging;
using Mars.Common.Tools;
using Mars.inPhoto.Core.Processing;
using Mars.inPhoto.Core.Properties;
using Mars.inPhoto.Core.Services;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	public class TwainCaptureDestination : ICaptureDestination, IService
	{
		private readonly IFileNameProvider fileNameProvider;
		private readonly IExternalToolsService externalToolsService;

		public TwainCaptureDestination(IFileNameProvider fileNameProvider, IExternalToolsService externalToolsService)
		{
			this.fileNameProvider = fileNameProvider;
			this.externalToolsService = externalToolsService;
		}

		public void Receive(ProcessorContext context)
		{
			CaptureHelper.Save(
				saveOriginal: () => SendToTwain(context.Preview, context),
				saveExtra: () => context.Extra.ToMaybe().Do(image => SendToTwain(image, context)),
				saveBoth: () =>
				{
					SendToTwain(context.Preview, context);
					context.Extra.ToMaybe().Do(image => SendToTwain(image, context));
				});
		}

		/// <summary>
		/// Returns the first codec whose format id matches the given format, or null when none
		/// does.
		/// </summary>
		private ImageCodecInfo GetEncoder(ImageFormat format)
		{
			ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

			foreach (ImageCodecInfo codec in codecs)
			{
				if (codec.FormatID == format.Guid)
				{
					return codec;
				}
			}
			return null;
		}

		private void SendToTwain(Bitmap image, ProcessorContext c)
		{
			var fileName = IOUtils.TempFileNameForCapture();
			fileName = Path.ChangeExtension(fileName, ".bmp");
			image.Save(fileName, ImageFormat.Bmp);
			Log.InfoFormat("Temporary image saved into file '{0}' for TWAIN external actions processing", fileName);
			externalToolsService.ExecutePostProcess(new []{fileName});
			using (var processedImage = new Bitmap(fileName))
			{
				Log.InfoFormat("Temporary image open from file for tags and TWAIN transfer");
				TagManager.ApplyTagsTo(c, processedImage);
				// Notification is held back here and sent once, after the temporary file is
				// deleted.
				SendToTwain(processedImage, notify: false);
			}
			File.Delete(fileName);
			Twain.NotifyTransfer();
			
			if (Settings.Default.TwainBackup)
			{
				// The backup writes the image as received, without the post-processing or tags
				// applied to the transferred copy.
				if (fileNameProvider.GetFileName(out string fn))
				{
					// Names ending in ".jpg" are saved as JPEG at quality 95; any other name uses
					// the plain Save overload.
					if (fn.EndsWith(".jpg"))
					{
						var eps = new EncoderParameters(1);
						eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
						image.Save(fn, GetEncoder(ImageFormat.Jpeg), eps);
					}
					else
					{
						image.Save(fn);
					}
					
				}
			}
		}

		public static void SendToTwain(Bitmap image, bool notify = true)
		{
			// The GUID with its dashes removed gives a unique name; SaveForTransfer then adds the
			// extension.
			var fileName = Path.Combine(AppInfo.TempDir, "twain_" + System.Guid.NewGuid().ToString().Replace("-", ""));
			Twain.SaveForTransfer(image, fileName);
			if (notify)
			{
				Twain.NotifyTransfer();
			}
		}

		public static void SendToTwain(string fileName)
		{
			// The bitmap is disposed only after the transfer file has been written and the
			// transfer notified.
			using (var image = new Bitmap(fileName))
			{
				SendToTwain(image);
			}
		}
	}
}
