using System;
using System.Drawing.Imaging;
using System.Linq;

namespace Mars.inPhoto.Core.CaptureDestinations
{
	/// <summary>
	/// The file extension that goes with an image format. It lives beside Twain.cs, its user, whose
	/// usings would make a Mars.Common type clash with System.Drawing's of the same name.
	/// </summary>
	public static class ImageFormatConverter
	{
		public class FormatInfo
		{
			public FormatInfo(ImageFormat imageFormat, string extension)
			{
				ImageFormat = imageFormat;
				Extension = extension;
			}

			public ImageFormat ImageFormat { get; private set; }
			public string Extension { get; private set; }
		}

		private static readonly FormatInfo[] formats =
		{
			new FormatInfo(ImageFormat.Jpeg, ".jpg"),
			new FormatInfo(ImageFormat.Png, ".png"),
			new FormatInfo(ImageFormat.Bmp, ".bmp"),
			new FormatInfo(ImageFormat.Tiff, ".tif"),
			new FormatInfo(ImageFormat.Gif, ".gif")
		};

		/// <summary>
		/// Null for a format not listed.
		/// </summary>
		public static FormatInfo GetFormatInfo(ImageFormat format)
		{
			return formats.FirstOrDefault(f => f.ImageFormat.Guid == format.Guid);
		}

		/// <summary>
		/// The format of a file extension such as ".png"; null for one not listed.
		/// </summary>
		public static FormatInfo GetFormatInfo(string extension)
		{
			return formats.FirstOrDefault(f => string.Equals(f.Extension, extension, StringComparison.OrdinalIgnoreCase));
		}
	}
}
