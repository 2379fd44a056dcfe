using Mars.Common.Profiles;

namespace Mars.inPhoto.Voice
{
    class VoiceSettingsProvider : CoreSettingsProvider
    {
        /// <summary>
        /// The name equals VoiceModuleAppSettings.VoiceModuleId. Every generated setting is routed
        /// through this provider.
        /// </summary>
        public VoiceSettingsProvider()
            : base(VoiceModuleAppSettings.VoiceModuleId)
        {
        }
    }
}
