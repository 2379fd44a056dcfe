/*
 * Exposes the three named correction presets read from the Presets setting, with Empty as
 * fallback. The static constructor fills the list and subscribes to ProfileChanged, so loading a
 * profile rebuilds the list from that profile's values. If the setting is null, the defaults from
 * CorrectionPresets are stored and saved first.
 */
using BackgroundCorrection.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BackgroundCorrection
{
  public class CorrectionPreset
  {
    /// <summary>
    /// One list object is kept for the life of the type; reloads clear and refill it, so Presets
    /// keeps returning that same object.
    /// </summary>
    private static readonly List<CorrectionPreset> presets;
    public static readonly CorrectionPreset Empty;

    public static IEnumerable<CorrectionPreset> Presets
    {
      get { return presets; }
    }

    public string Name { get; private set; }
    public string Title { get; private set; }
    public double NormalizationGain { get; private set; }
    public double WhitebalanceGain { get; private set; }

    static CorrectionPreset()
    {
      // Empty is built from a default PresetData, so both of its gains are 0.
      Empty = new CorrectionPreset(new CorrectionPresets.PresetData(), "Empty", "Empty");
      presets = new List<CorrectionPreset>();
      Initialize();
      // A loaded profile brings its own stored presets.
      BackgroundCorrectionAppSettings.ProfileChanged += (s, e) => Initialize();
    }

    public static void Initialize()
    {
      if (Settings.Default.Presets == null)
        SaveDefaultPresets();
      LoadPresets();
    }

    private static void LoadPresets()
    {
      presets.Clear();
      // Name is the fixed key that FindByName matches; Title is the display text from resources.
      presets.Add(new CorrectionPreset(Settings.Default.Presets.Low, "Low", Resources.Presets_Low));
      presets.Add(new CorrectionPreset(Settings.Default.Presets.Middle, "Middle", Resources.Presets_Middle));
      presets.Add(new CorrectionPreset(Settings.Default.Presets.High, "High", Resources.Presets_High));
    }

    private static void SaveDefaultPresets()
    {
      Settings.Default.Presets = new CorrectionPresets();
      // Need to save settings since they are not being saved by PropertySettings
      // inside WhiteBalance parameters panel.
      Settings.Default.Save();
    }

    public static CorrectionPreset FindByName(string profileName)
    {
      // Matching ignores case, and an unknown or null name gives Empty. Low, Middle and High are
      // distinct, so SingleOrDefault finds at most one.
      return Presets.SingleOrDefault(e => e.Name.Equals(profileName, StringComparison.InvariantCultureIgnoreCase)) ?? Empty;
    }

    private CorrectionPreset(CorrectionPresets.PresetData data, string name, string title)
    {
      // Gains are copied into the preset, so later edits to the PresetData do not change a preset
      // already built.
      NormalizationGain = data.NormalizationGain;
      WhitebalanceGain = data.WhitebalanceGain;
      Name = name;
      Title = title;
    }

    public override string ToString()
    {
      return Title;
    }
  }
}
