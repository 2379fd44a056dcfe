/*
 * Multiplies width by height; a 640 by 480 rectangle gives 307200.
 */
using System.Drawing;

namespace Mars.Common.Tools
{
	public static class DrawingUtils
	{
		public static int Area(Rectangle rectangle)
		{
			return rectangle.Width * rectangle.Height;
		}

		public static int Area(Size size)
		{
			return size.Width * size.Height;
		}
	}
}
