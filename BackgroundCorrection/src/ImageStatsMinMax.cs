/*
 * Wraps Emgu CV's MinMax so the per-channel minima, maxima and their locations can be read as
 * properties after Calculate. The arrays are null until Calculate runs, and each call replaces all
 * four. Index 0 is the first channel.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System.Drawing;

namespace BackgroundCorrection
{
  internal struct ImageStatsMinMax
  {
    public double[] MinValues {
      get {
        return minValues;
      }
    }

    public double[] MaxValues {
      get {
        return maxValues;
      }
    }

    public Point[] MinLocations {
      get {
        return minLocations;
      }
    }

    public Point[] MaxLocations {
      get {
        return maxLocations;
      }
    }

    private double[] minValues;
    private double[] maxValues;
    private Point[] minLocations;
    private Point[] maxLocations;

    public void Calculate<TColor, TDepth>(Image<TColor, TDepth> image)
      where TColor : struct, IColor
      where TDepth : new()
    {
      image.MinMax(out minValues, out maxValues, out minLocations, out maxLocations);
    }
  }
}
