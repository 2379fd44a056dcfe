/*
 * Holds one image in both BGR and HLS form and applies lightness, saturation and white-balance
 * corrections to it. Setting Bitmap rebuilds both forms, so Bitmap must be set before any
 * operation. Each operation that changes pixels ends by assigning Bitmap, so the next step starts
 * from that result. WhitebalanceCalcLUT must run before WhitebalanceRender, which uses the table
 * left in balance.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Linq;

namespace BackgroundCorrection
{
  public class BackgroundCorrector
  {
    public const double NormalizationShift = -4;
    public const double GammaCorrection = 1.38;
    private Image<Bgr, byte> imageBgr;
    private Image<Hls, byte> imageHls;
    private Bitmap bitmap;
    private ChartWhitebalance balance;

    public Bitmap Bitmap {
      get {
        return bitmap;
      }
      set {
        bitmap = value;
        BitmapUpdated();
      }
    }

    private void BitmapUpdated()
    {
      imageBgr = new Image<Bgr, byte>(bitmap);
      imageHls = new Image<Hls, byte>(bitmap);
    }

    public void Whitebalance(double shift = 0)
    {
      balance = new ChartWhitebalance();
      balance.Calculate(imageBgr, shift);
      balance.Render(imageBgr, imageBgr);
      balance = null;
      Bitmap = imageBgr.Bitmap;
    }

    public void WhitebalanceCalcLUT(decimal shift)
    {
      balance = new ChartWhitebalance();
      balance.Calculate(imageBgr, (double)shift);
    }

    public void WhitebalanceRender()
    {
      balance.Render(imageBgr, imageBgr);
      Bitmap = imageBgr.Bitmap;
    }

    public void NormalizeBySides(double shift)
    {
      FilterLightness(lightness =>
      {
        var target = Normalization.CalculateMinLightnessBySides(lightness);
        NormalizeLightness(lightness, target, shift);
      });
    }

    public void NormalizeBySidesAvg(double shift)
    {
      FilterLightness(lightness =>
      {
        var target = Normalization.CalculateAvgLightnessBySides(lightness);
        NormalizeLightness(lightness, target, shift);
      });
    }

    private static void NormalizeLightness(Image<Gray, byte> image, double target, double shift)
    {
      // Maps target+shift to 255 and scales linearly, clipping above. For example, target 200 and
      // shift -4 give a gain of 255/196≈1.30, so 100 becomes 130 and 196 or more becomes 255.
      var gain = 255.0 / (target + shift);
      var lut = new byte[256, 1];
      for(var i=0; i<256; ++i)
      {
        lut[i, 0] = (byte)Math.Min((i * gain), 255.0);
      }

      ApplyLUT(image, lut);
    }

    private static void ApplyLUT(Image<Gray, byte> image, byte[,] lut)
    {
      using (Matrix<byte> m = new Matrix<byte>(lut))
        CvInvoke.LUT(image, m, image);
    }

    public void CorrectGamma(decimal gamma)
    {
      FilterLightness(lightness =>
      {
        CorrectGamma(lightness, (double)gamma);
      });
    }

    private static void CorrectGamma(Image<Gray, byte> image, double gamma)
    {
      var lut = new byte[256, 1];
      for (var i = 0; i < 256; ++i)
      {
        // Ends 0 and 255 stay fixed, and gamma above 1 darkens midtones: with 1.38, level 128
        // becomes about 98, truncated by the cast.
        lut[i, 0] = (byte)(Math.Pow(i / 255.0, gamma) * 255.0);
      }
      
      ApplyLUT(image, lut);
    }

    private void FilterLightness(Action<Image<Gray, byte>> filter)
    {
      // Index 1 of the HLS image is the L channel. The channel is a separate image, so it must be
      // written back before the HLS form becomes Bitmap.
      var lightness = imageHls[1];
      filter.Invoke(lightness);
      imageHls[1] = lightness;
      Bitmap = imageHls.Bitmap;
    }

    public void AutoNormalize(double shift, double gamma, bool correctGamma = true, bool correctSaturation = true)
    {
      // Capping shift at -1 keeps the gain above 255/current. The side average therefore rises on
      // each pass, and the loop stops once a pass gains 0.1 or less.
      shift = Math.Min(shift, -1);

      FilterLightness(lightness =>
      {
        var prev = 0.0;
        var current = Normalization.CalculateAvgLightnessBySides(lightness);
        if (current >= 255.0)
          return;
        while (current - prev > 0.1)
        {
          NormalizeLightness(lightness, current, shift);
          prev = current;
          current = Normalization.CalculateAvgLightnessBySides(lightness);
        }
        // Saturation gets 1/gamma, so a gamma above 1 lifts saturation while the same gamma
        // darkens lightness.
        if (correctSaturation)
          CorrectSaturation(gamma);
        if (correctGamma)
          CorrectGamma(lightness, gamma);
      });
    }

    private void CorrectSaturation(double gamma)
    {
      var saturation = imageHls[2];
      CorrectGamma(saturation, 1 / gamma);
      imageHls[2] = saturation;
    }

    public void CorrectColors(double gamma)
    {
      CorrectSaturation(gamma);
      Bitmap = imageHls.Bitmap;
    }
  }
}
