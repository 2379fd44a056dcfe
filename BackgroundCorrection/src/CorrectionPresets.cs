/*
 * Gain pairs stored in the Presets setting, one pair per level. A new instance holds Low (-3,-3),
 * Middle (-5,-5) and High (-10,-10).
 */
namespace BackgroundCorrection
{
  public class CorrectionPresets
  {
    public class PresetData
    {
      public double NormalizationGain { get; set; }
      public double WhitebalanceGain { get; set; }

      public PresetData()
      {

      }

      public PresetData(double normalizationGain, double whitebalanceGain)
      {
        NormalizationGain = normalizationGain;
        WhitebalanceGain = whitebalanceGain;
      }
    }

    private static readonly PresetData low = new PresetData(-3, -3);
    private static readonly PresetData middle = new PresetData(-5, -5);
    private static readonly PresetData high = new PresetData(-10, -10);

    public PresetData Low { get; set; }
    public PresetData Middle { get; set; }
    public PresetData High { get; set; }

    public CorrectionPresets()
    {
      // All new instances share these static PresetData objects rather than copies of them.
      Low = low;
      Middle = middle;
      High = high;
    }
  }
}
