/*
 * Checks the background-correction code on small synthetic pictures, each a uniform border around
 * a centre square of another colour, drawn with GDI+ and judged by sampling one corner pixel and
 * the centre pixel. Most tests set a BackgroundCorrector's Bitmap, run one correction and compare
 * the samples with tolerant ranges. The whitebalance test also renders through ChartWhitebalance
 * into a separate, freshly made Image to see that only pixels inside the given rectangle change.
 * The preset test expects the settings file under AppInfo.UserDataDir to exist once
 * CorrectionPreset.Presets has been enumerated.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using BackgroundCorrection;
using Emgu.CV;
using Emgu.CV.Structure;
using Mars.Common;
using Xunit;

namespace MarsinPhoto.Tests
{
  public class BackgroundCorrectionTests
  {
    /// <summary>
    /// A picture filled with border, with a centre square of another colour.
    /// </summary>
    internal static Bitmap Picture(Color border, Color centre, int size = 60)
    {
      var bitmap = new Bitmap(size, size);
      using (var g = Graphics.FromImage(bitmap))
      {
        g.Clear(border);
        // With size 60 the square spans 20 to 39 on both axes, so the centre sample at 30 lands
        // inside it and the corner sample at 1,1 lands in the border.
        using (var brush = new SolidBrush(centre))
          g.FillRectangle(brush, size / 3, size / 3, size / 3, size / 3);
      }
      return bitmap;
    }

    private static Color Centre(Bitmap b) => b.GetPixel(b.Width / 2, b.Height / 2);
    private static Color Corner(Bitmap b) => b.GetPixel(1, 1);

    [Fact]
    public void AutoNormalizeLiftsGreyBorderToWhiteAndKeepsCentreDark()
    {
      var corrector = new BackgroundCorrector { Bitmap = Picture(Color.FromArgb(190, 190, 190), Color.FromArgb(40, 40, 40)) };
      corrector.AutoNormalize(BackgroundCorrector.NormalizationShift, BackgroundCorrector.GammaCorrection);
      Assert.True(Corner(corrector.Bitmap).R > 245, Corner(corrector.Bitmap).ToString());
      Assert.True(Centre(corrector.Bitmap).R < 60, Centre(corrector.Bitmap).ToString());
    }

    [Fact]
    public void WhitebalanceMapsTintedLightPatchToNeutralWhite()
    {
      var corrector = new BackgroundCorrector { Bitmap = Picture(Color.FromArgb(240, 220, 190), Color.FromArgb(20, 30, 40)) };
      corrector.Whitebalance(-3);
      var white = Corner(corrector.Bitmap);
      Assert.True(white.R > 250 && white.G > 250 && white.B > 250, white.ToString());

      // Rendering into another image writes the balanced pixels inside the bounds into it and
      // leaves the source as it was.
      var source = new Image<Bgr, byte>(Picture(Color.FromArgb(240, 220, 190), Color.FromArgb(20, 30, 40)));
      var balance = new ChartWhitebalance();
      balance.Calculate(source, -3);
      var destination = new Image<Bgr, byte>(new Size(60, 60));
      // The rectangle is the left half, so the corner at 1,1 is balanced, while 45,1 keeps the
      // zero blue of the freshly made destination.
      balance.Render(destination, source, new Rectangle(0, 0, 30, 60));
      Assert.True(Corner(destination.Bitmap).B > 250, Corner(destination.Bitmap).ToString());
      Assert.Equal(0, destination.Bitmap.GetPixel(45, 1).B);
      Assert.Equal(190, Corner(source.Bitmap).B);
    }

    [Fact]
    public void NormalizationGammaAndColourFiltersChangeLightnessAndSaturation()
    {
      // Normalising by the border minimum (200) with shift -4 gives gain 255/196: the border clips
      // to white and a mid grey of 100 rises to about 130.
      var corrector = new BackgroundCorrector { Bitmap = Picture(Color.FromArgb(200, 200, 200), Color.FromArgb(100, 100, 100)) };
      corrector.NormalizeBySides(-4);
      Assert.Equal(255, Corner(corrector.Bitmap).R);
      Assert.InRange(Centre(corrector.Bitmap).R, 128, 132);

      corrector.Bitmap = Picture(Color.FromArgb(200, 200, 200), Color.FromArgb(100, 100, 100));
      corrector.NormalizeBySidesAvg(-4);
      Assert.InRange(Centre(corrector.Bitmap).R, 128, 132);

      // Each corner counts: 10, 20, 30 and 40 average to 25.
      var corners = new Bitmap(20, 20);
      using (var g = Graphics.FromImage(corners))
      {
        g.Clear(Color.Gray);
        foreach (var (x, y, v) in new[] { (0, 0, 10), (15, 0, 20), (0, 15, 30), (15, 15, 40) })
          using (var brush = new SolidBrush(Color.FromArgb(v, v, v)))
            g.FillRectangle(brush, x, y, 5, 5);
      }
      // The last argument is a count of decimal places for xUnit, so the average must round to
      // 25.0.
      Assert.Equal(25, Normalization.CalculateAvgLightnessByCorners(new Image<Bgr, byte>(corners).Convert<Gray, byte>()), 1);

      // Gamma 1.38 maps a lightness of 128 to 98.
      corrector.Bitmap = Picture(Color.FromArgb(128, 128, 128), Color.FromArgb(128, 128, 128));
      corrector.CorrectGamma(1.38m);
      Assert.InRange(Centre(corrector.Bitmap).R, 97, 99);

      // Colour correction raises saturation and keeps the hue.
      corrector.Bitmap = Picture(Color.FromArgb(160, 100, 100), Color.FromArgb(160, 100, 100));
      corrector.CorrectColors(1.38);
      var c = Centre(corrector.Bitmap);
      Assert.True(c.GetSaturation() > Color.FromArgb(160, 100, 100).GetSaturation() + 0.05, c.ToString());
      // R above equal G and B means the colour still has a red hue.
      Assert.True(c.R > c.G && c.G == c.B, c.ToString());
    }

    [Fact]
    public void PresetsAreStoredOnFirstUseAndFoundByNameIgnoringCase()
    {
      Assert.Equal(3, CorrectionPreset.Presets.Count());
      var file = File.ReadAllText(Path.Combine(AppInfo.UserDataDir, "BackgroundCorrection.settings.xml"));
      Assert.Contains("-10", file);
      // Reload re-reads the stored settings before Initialize runs again, so the lookups below
      // work from what was written.
      BackgroundCorrection.Properties.Settings.Default.Reload();
      CorrectionPreset.Initialize();
      Assert.Equal(-5, CorrectionPreset.FindByName("middle").NormalizationGain);
      Assert.Equal(-10, CorrectionPreset.FindByName("HIGH").WhitebalanceGain);
      // An unknown name gives the shared Empty preset rather than null.
      Assert.Same(CorrectionPreset.Empty, CorrectionPreset.FindByName("unknown"));
    }
  }
}
