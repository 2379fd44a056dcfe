/*
 * Builds a per-channel lookup table that stretches a sampled white and black to full white and
 * black in linear light, then applies it to BGR images. Calculate finds the lightest and darkest
 * 5x5 patch and decodes them with the Rec. 709 transfer curve. It then fills lut. Render passes
 * each channel through its column of lut. If any channel's white is not above its black, Calculate
 * marks the table unusable and Render leaves the image as it is.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Linq;

namespace BackgroundCorrection
{
  /// <summary>
  /// Provides ability to white balance an image.
  /// </summary>
  internal class ChartWhitebalance
  {
    public enum Settings
    {
      ChartName,
      UseSecondary,
      AutoBlackWhite,
      Info
    }

    public enum Chart
    {
      AbsoluteBlackandWhite,
      MacBethColorCheckerChart,
      QP201,
      Medicol104
    }

    private const Chart SelectedChart = Chart.AbsoluteBlackandWhite;
    private bool useBlack = true;
    private bool autoBlackWhite = true;

    private Bgr white;
    private Bgr black;

    /// <summary>
    /// The row is the input level 0–255 and the column is the channel in B, G, R order.
    /// </summary>
    private readonly byte[,] lut = new byte[256, 3];
    private bool applyLUT;

    public void Calculate(Image<Bgr, byte> source, double shift)
    {
      var rect = new Rectangle(Point.Empty, source.Size);
      Calculate(source, rect, shift);
    }

    public void Calculate(Image<Bgr, byte> source, Rectangle bounds, double shift)
    {
      if (autoBlackWhite)
      {
        // With shift 0 a patch must be strictly brighter to become white. A positive shift lets a
        // patch up to shift*3 darker replace it, so later patches in scan order win. A negative
        // shift demands a margin.
        var tolerance = shift * 3;
        white = new Bgr(Color.Black);
        black = new Bgr(Color.White);

        var top = bounds.Top;
        // Patches are 5x5 and step by 3, so they overlap. For example, width 100 gives right 94,
        // so x runs 0, 3, …, 93.
        var bottom = bounds.Bottom - 5 - 1;
        var whiteness = white.Red + white.Green + white.Blue;
        var blackness = black.Red + black.Green + black.Blue;
        for (int y = top; y <= bottom; y += 3)
        {
          var left = bounds.Left;
          var right = bounds.Right - 5 - 1;
          for (int x = left; x <= right; x += 3)
          {
            source.ROI = new Rectangle(x, y, 5, 5);
            var current = source.GetAverage();
            var currentness = current.Red + current.Green + current.Blue;
            if (currentness + tolerance > whiteness)
            {
              white = current;
              whiteness = currentness;
            }
            if (currentness < blackness)
            {
              black = current;
              blackness = currentness;
            }
          }
        }
        source.ROI = Rectangle.Empty;
      }

      var workingWhite = InverseGammaCorrection(white);
      var workingBlack = InverseGammaCorrection(black);

      var gammaWhite = workingWhite.MCvScalar.ToArray();
      var gammaBlack = workingBlack.MCvScalar.ToArray();
      // A channel whose white is not above its black would give a zero or negative range below, so
      // Calculate stops there.
      for (int i = 0; i <= 2; i++)
      {
        if (gammaWhite[i] <= gammaBlack[i])
        {
          applyLUT = false;
          return;
        }
      }

      var inverseReferenceColor = new double[] { 1, 1, 1 };
      var inverseReferenceBlack = new double[3];
      if (useBlack)
      {
        var rint = new double[3];
        for (int i = 0; i <= 2; i++)
        {
          // This is the per-channel scale that maps the black sample to 0 and the white sample to
          // 1 in linear light.
          rint[i] = (inverseReferenceColor[i] - inverseReferenceBlack[i]) / (gammaWhite[i] - gammaBlack[i]);
        }

        for (int i = 0; i <= 255; i++)
        {
          // Each level is decoded, stretched, re-encoded and capped at 255. For example, linear
          // white 0.5 and black 0 give a scale of 2. A level whose linear value is 0.25 then
          // becomes linear 0.5, which encodes to level 180.
          var ig = InverseGammaCorrection(i);
          for (int k = 0; k <= 2; k++)
          {
            lut[i, k] = (byte)Math.Min(Math.Round(GammaCorrection((ig - gammaBlack[k]) * rint[k] + inverseReferenceBlack[k])), 255);
          }
        }
      }
      else
      {
        var rint = new double[3];
        for (int i = 0; i <= 2; i++)
        {
          rint[i] = inverseReferenceColor[i] / gammaWhite[i];
        }

        for (int i = 0; i <= 255; i++)
        {
          var ig = InverseGammaCorrection(i);
          for (int k = 0; k <= 2; k++)
          {
            lut[i, k] = (byte)Math.Min(Math.Round(GammaCorrection(ig * rint[k])), 255);
          }
        }
      }

      applyLUT = true;
    }

    public void Render(Image<Bgr, byte> dst, Image<Bgr, byte> src)
    {
      var rect = new Rectangle(Point.Empty, src.Size);
      Render(dst, src, rect);
    }

    private byte[,] GetLut(int channel)
    {
      var result = new byte[256, 1];
      for (var i = 0; i <= 255; i++)
      {
        result[i, 0] = lut[i, channel];
      }

      return result;
    }

    public void Render(Image<Bgr, byte> dst, Image<Bgr, byte> src, Rectangle bounds)
    {
      if (!applyLUT)
      {
        return;
      }

      // ROI limits the work to bounds. Both images are reset afterwards so callers see the full
      // images.
      src.ROI = bounds;
      dst.ROI = bounds;
      for (var i = 0; i < 3; i++)
        using (Matrix<byte> m = new Matrix<byte>(GetLut(i)))
        using (var tmp = src[i])
        {
          // The channel is a separate image and must be assigned into dst.
          CvInvoke.LUT(tmp, m, tmp);
          dst[i] = tmp;
        }
      src.ROI = Rectangle.Empty;
      dst.ROI = Rectangle.Empty;
    }

    public double[] GammaCorrection(double[] value, double scale = 255)
    {
      var result = new double[value.Length];
      for (var i = 0; i <= value.Length - 1; i++)
      {
        result[i] = GammaCorrection(value[i], scale);
      }

      return result;
    }

    public double GammaCorrection(double value, double scale = 255)
    {
      // Rec. 709 encoding uses a 4.5x linear part up to 0.018 and power 0.45 above it. Inputs
      // below 0 give 0, and 1 or more gives scale.
      if (value > 0.018)
      {
        if (value >= 1)
        {
          return scale;
        }

        return (1.099 * Math.Pow(value, 0.45) - 0.099) * scale;
      }

      if (value < 0)
      {
        return 0;
      }

      return 4.5 * value * scale;
    }

    public double InverseGammaCorrection(double value, double scale = 255)
    {
      // The level is divided by scale first, so 255 decodes to 1. At or below 0.081 the linear
      // part is undone; above it, the power part uses exponent 1/0.45.
      if (scale != 1)
      {
        value = value / scale;
      }

      if (value <= 0.081)
      {
        return value / 4.5;
      }

      return Math.Pow((value + 0.099) / 1.099, 2.22222222);
    }

    private Bgr InverseGammaCorrection(Bgr value)
    {
      return new Bgr()
      {
        Red = InverseGammaCorrection(value.Red),
        Green = InverseGammaCorrection(value.Green),
        Blue = InverseGammaCorrection(value.Blue)
      };
    }
  }
}
