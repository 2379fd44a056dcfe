/*
 * Registers the voice module's seven Settings properties as General settings under the module id
 * "Voice". It exposes Settings.Default as the module's settings object. Each profile callback is
 * forwarded to a matching static event with this object as sender. Profile names are passed along
 * as event data.
 */
using Mars.Common;
using Mars.Common.Profiles;
using Mars.Common.Tools;
using Mars.inPhoto.Voice.Properties;
using System;
using System.Configuration;

namespace Mars.inPhoto.Voice
{
    public class VoiceModuleAppSettings : ModuleAppSettings
    {
        public const string VoiceModuleId = "Voice";

        /// <summary>
        /// Every event starts with an empty handler, so the callbacks can invoke it without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public static event EventHandler<EventArgs<string>> ProfileChanged = (s, e) => {};
        public static event EventHandler<EventArgs<string>> ProfileUpdated = (s, e) => { };
        public static event EventHandler ProfileSaving = (s, e) => { };
        public static event EventHandler LatestProfileModified = (s, e) => { };
        public VoiceModuleAppSettings()
        {
            // Property names are taken from the listed expressions, so renaming a setting keeps
            // this list in step.
            var names = PropertiesFor<Settings>()
                .Property(_ => _.VoiceControlEnabled)
                .Property(_ => _.ControlSwitch)
                .Property(_ => _.CaptureToTwain)
                .Property(_ => _.CaptureToFile)
                .Property(_ => _.UpdateAeAf)
                .Property(_ => _.VoiceInformantEnabled)
                .Property(_ => _.SapiSupportChecked)
                .GetNames();

            AddConfigSettings(names, SettingsType.General);
        }

        public override string ModuleId => VoiceModuleId;

        public override ApplicationSettingsBase ModuleSettings => Settings.Default;

        public override Action<string> ProfileChangedCallback => name => ProfileChanged(this, new EventArgs<string> { Data = name });

        public override Action<string> ProfileUpdatedCallback => name => ProfileUpdated(this, new EventArgs<string> { Data = name });

        public override Action ProfileSavingCallback => () => ProfileSaving(this, EventArgs.Empty);

        public override Action LatestProfileModifiedCallback => () => LatestProfileModified(this, EventArgs.Empty);
    }
}
