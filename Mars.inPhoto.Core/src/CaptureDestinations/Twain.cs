/*
 * Writes bitmaps to files for TWAIN transfer and signals each transfer through the shared
 * TwainMessenger.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mars.Common;
using Mars.inPhoto.Core.Messaging.Twain;
using Mars.inPhoto.Core.Processing;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	public static class Twain
	{
		public static void SaveForTransfer(Bitmap image, string fileName)
		{
			// Keeps the image's own format when the converter knows it and falls back to BMP
			// otherwise. The extension is then replaced to match the format.
			var formatInfo = ImageFormatConverter.GetFormatInfo(image.RawFormat)
				?? ImageFormatConverter.GetFormatInfo(ImageFormat.Bmp);
			fileName = Path.ChangeExtension(fileName, formatInfo.Extension);
			image.Save(fileName, formatInfo.ImageFormat);
		}

		public static void NotifyTransfer()
		{
			TwainMessenger.Instance.NotifyTwainTransfer();
		}
	}
}
