// Stand-in for the Emgu CV library (not served by any registry here): the colour and scalar types
// that the project calls, written from its callers.
using System.Drawing;

namespace Emgu.CV
{
  /// <summary>
  /// A pixel colour with Dimension channels, read and written as a scalar.
  /// </summary>
  public interface IColor
  {
    int Dimension { get; }
    Structure.MCvScalar MCvScalar { get; set; }
  }
}

namespace Emgu.CV.Structure
{
  public struct MCvScalar
  {
    public double V0, V1, V2, V3;

    public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
    {
      V0 = v0; V1 = v1; V2 = v2; V3 = v3;
    }

    public double[] ToArray()
    {
      return new[] { V0, V1, V2, V3 };
    }
  }

  public struct Bgr : IColor
  {
    public double Blue { get; set; }
    public double Green { get; set; }
    public double Red { get; set; }

    public Bgr(Color color) : this()
    {
      Blue = color.B; Green = color.G; Red = color.R;
    }

    public int Dimension { get { return 3; } }

    public MCvScalar MCvScalar
    {
      get { return new MCvScalar(Blue, Green, Red); }
      set { Blue = value.V0; Green = value.V1; Red = value.V2; }
    }
  }

  public struct Gray : IColor
  {
    public double Intensity { get; set; }

    public int Dimension { get { return 1; } }

    public MCvScalar MCvScalar
    {
      get { return new MCvScalar(Intensity); }
      set { Intensity = value.V0; }
    }
  }

  /// <summary>
  /// Hue 0..179, lightness and saturation 0..255, as OpenCV keeps them in 8-bit images.
  /// </summary>
  public struct Hls : IColor
  {
    public double Hue { get; set; }
    public double Lightness { get; set; }
    public double Satuation { get; set; }

    public int Dimension { get { return 3; } }

    public MCvScalar MCvScalar
    {
      get { return new MCvScalar(Hue, Lightness, Satuation); }
      set { Hue = value.V0; Lightness = value.V1; Satuation = value.V2; }
    }
  }
}
