/*
 * Measures the lightness of a grayscale image along its borders or corners for BackgroundCorrector
 * to use as a normalization target. The border and corner methods move the ROI over 5-pixel strips
 * or squares and read the mean or minimum there. They clear ROI before returning. They assume the
 * image is at least 5 pixels in each direction.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Linq;

namespace BackgroundCorrection
{
  internal class Normalization
  {
    private const int WindowSize = 5;

    public static double CalculateMaxLightness(Image<Gray, byte> source)
    {
      ImageStatsMinMax minmax = new ImageStatsMinMax();
      minmax.Calculate(source);
      // The single gray channel's maximum is at index 0.
      return minmax.MaxValues[0];
    }

    public static double CalculateAvgLightness(Image<Gray, byte> source)
    {
      Gray avg = source.GetAverage();
      // The mean is taken over the current ROI, or over the whole image when no ROI is set.
      return avg.Intensity;
    }

    public static double CalculateAvgLightnessByCorners(Image<Gray, byte> source)
    {
      // The four 5x5 corner means count equally: 10, 20, 30 and 40 give 25.
      const int ds = WindowSize;
      double sum = 0;
      var size = source.Size;
      source.ROI = new Rectangle(0, 0, ds, ds);
      sum += source.GetAverage().Intensity;
      source.ROI = new Rectangle(size.Width - ds, 0, ds, ds);
      sum += source.GetAverage().Intensity;
      source.ROI = new Rectangle(0, size.Height - ds, ds, ds);
      sum += source.GetAverage().Intensity;
      source.ROI = new Rectangle(size.Width - ds, size.Height - ds, ds, ds);
      sum += source.GetAverage().Intensity;
      source.ROI = Rectangle.Empty;
      return sum / 4;
    }

    public static double CalculateMinLightnessByCorners(Image<Gray, byte> source)
    {
      const int dCorner = WindowSize;
      // Starting at 256, above any byte value, lets the first corner's minimum always win.
      double minLightness = 256;
      ImageStatsMinMax mm = new ImageStatsMinMax();
      // top left corner
      source.ROI = new Rectangle(0, 0, dCorner, dCorner);
      mm.Calculate(source);
      // ROI is cleared before the next rectangle is built, because Width and Height follow the ROI
      // in Emgu CV and the next rectangle needs the full size.
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // top right corner
      source.ROI = new Rectangle(source.Width - dCorner, 0, dCorner, dCorner);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // bottom left corner
      source.ROI = new Rectangle(0, source.Height - dCorner, dCorner, dCorner);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // bottom right corner
      source.ROI = new Rectangle(source.Width - dCorner, source.Height - dCorner, dCorner, dCorner);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // result
      return minLightness;
    }

    public static double CalculateMinLightnessBySides(Image<Gray, byte> source)
    {
      const int dSide = WindowSize;
      // The result is the darkest pixel in any 5-pixel border strip. Corner pixels fall in two
      // strips, which does not change a minimum.
      double minLightness = 256;
      ImageStatsMinMax mm = new ImageStatsMinMax();
      // top side
      source.ROI = new Rectangle(0, 0, source.Width, dSide);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // right side
      source.ROI = new Rectangle(source.Width - dSide, 0, dSide, source.Height);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // bottom side
      source.ROI = new Rectangle(0, source.Height - dSide, source.Width, dSide);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // left side
      source.ROI = new Rectangle(0, 0, dSide, source.Height);
      mm.Calculate(source);
      source.ROI = Rectangle.Empty;
      minLightness = Math.Min(mm.MinValues[0], minLightness);
      // result
      return minLightness;
    }

    public static double CalculateAvgLightnessBySides(Image<Gray, byte> source)
    {
      const int dSide = WindowSize;
      double sum = 0;
      // Size is read once before any ROI is set, because it follows the ROI while one is active.
      // Each strip's mean counts equally, so on a 100x50 image the 100x5 top strip weighs the same
      // as a 5x50 side strip.
      var size = source.Size;
      // top side
      source.ROI = new Rectangle(0, 0, size.Width, dSide);
      sum += source.GetAverage().Intensity;
      // right side
      source.ROI = new Rectangle(size.Width - dSide, 0, dSide, size.Height);
      sum += source.GetAverage().Intensity;
      // bottom side
      source.ROI = new Rectangle(0, size.Height - dSide, size.Width, dSide);
      sum += source.GetAverage().Intensity;
      // left side
      source.ROI = new Rectangle(0, 0, dSide, size.Height);
      sum += source.GetAverage().Intensity;
      // result
      source.ROI = Rectangle.Empty;
      // For example, side means of 200, 210, 190 and 220 give 205.
      return sum / 4;
    }
  }
}
