/*
 * Registers the module's five user-scoped settings with the profile framework and passes profile
 * events on as static events. The framework reads ModuleId and ModuleSettings to find where the
 * values live. Each callback property returns a delegate that raises a matching static event. That
 * lets listeners such as CorrectionPreset react without holding an instance.
 */
using BackgroundCorrection.Properties;
using Mars.Common.Profiles;
using System;
using System.Configuration;

namespace BackgroundCorrection
{
  public class BackgroundCorrectionAppSettings : ModuleAppSettings
  {
    public const string BackgroundCorrectionModuleId = "BackgroundCorrection";

    public BackgroundCorrectionAppSettings()
    {
      // Each lambda names a Settings property, and the names collected are registered as user
      // settings. A new Settings property needs its own Property call here to be registered.
      var names = PropertiesFor<Settings>()
        .Property(_ => _.Enabled)
        .Property(_ => _.Mode)
        .Property(_ => _.Preset)
        .Property(_ => _.ProcessPreview)
        .Property(_ => _.Presets)
        .GetNames();
      AddConfigSettings(names, SettingsType.User);
    }

    public override string ModuleId
    {
      get
      {
        return BackgroundCorrectionModuleId;
      }
    }

    public override ApplicationSettingsBase ModuleSettings {
      get
      {
        return Settings.Default;
      }
    }

    /// <summary>
    /// Events start with an empty delegate, so Invoke never meets null when nothing has subscribed.
    /// The sender is the settings instance and Data carries the profile name.
    /// </summary>
    public static event EventHandler<Mars.Common.Tools.EventArgs<string>> ProfileChanged = delegate { };
    public override Action<string> ProfileChangedCallback
    {
      get
      {
        return name => ProfileChanged.Invoke(this, new Mars.Common.Tools.EventArgs<string>() { Data = name });
      }
    }

    public static event EventHandler<Mars.Common.Tools.EventArgs<string>> ProfileUpdated = delegate { };
    public override Action<string> ProfileUpdatedCallback
    {
      get
      {
        return name => ProfileUpdated.Invoke(this, new Mars.Common.Tools.EventArgs<string>() { Data = name });
      }
    }

    public static event EventHandler ProfileSaving = delegate { };
    public override Action ProfileSavingCallback
    {
      get
      {
        return () => ProfileSaving.Invoke(this, EventArgs.Empty);
      }
    }

    public static event EventHandler LatestProfileModified = delegate { };
    public override Action LatestProfileModifiedCallback
    {
      get
      {
        return () => LatestProfileModified.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
