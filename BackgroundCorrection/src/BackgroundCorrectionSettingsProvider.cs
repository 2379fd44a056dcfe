/*
 * Settings provider bound to this module's id; each Settings property names this type in its
 * SettingsProvider attribute.
 */
using Mars.Common.Profiles;

namespace BackgroundCorrection
{
  class BackgroundCorrectionSettingsProvider : CoreSettingsProvider
  {
    public BackgroundCorrectionSettingsProvider()
      : base(BackgroundCorrectionAppSettings.BackgroundCorrectionModuleId)
    {
    }
  }
}
