using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mars.Common.Processing
{
	/// <summary>
	/// Keeps the EXIF items of the image being processed so that the result image gets them back.
	/// </summary>
	public abstract class ImageProcessorServiceBase
	{
		private PropertyItem[] tags = new PropertyItem[0];

		protected void LoadTags(Bitmap image)
		{
			tags = image.PropertyItems;
		}

		protected ImageProcessorResult RestoreTags(ImageProcessorResult result)
		{
			if (result.Image == null || tags.Length == 0)
				return result;
			try
			{
				result.Image.SetPropertyItem(tags[0]);
			}
			catch (NotSupportedException)
			{
				// Mono's GDI+ keeps items only on pictures read from a file format, so the result is
				// read back from PNG.
				var stream = new MemoryStream();
				result.Image.Save(stream, ImageFormat.Png);
				result.Image = new Bitmap(stream);
			}
			foreach (var tag in tags)
				result.Image.SetPropertyItem(tag);
			return result;
		}
	}
}
