using System.Drawing;

namespace Mars.Common.Tools
{
	public static class ResizingUtils
	{
		/// <summary>
		/// True when size fits inside bounds, so reaching bounds would mean enlarging.
		/// </summary>
		public static bool FillsIn(Size size, Size bounds)
		{
			return size.Width <= bounds.Width && size.Height <= bounds.Height;
		}
	}
}
