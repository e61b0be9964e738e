namespace Stimuli.Pod
{
    /// <summary>
    /// The nominal pod: the attenuation at which each stimulus family reaches its reference level
    /// (a 0 dB FS RMS signal gives 100 dB SPL unattenuated). Calibration measures each point at
    /// this setting and stores the attenuation corrected by the measured error.
    /// </summary>
    public static class PodReferenceCalibration
    {
        public struct AttenuatorSetting
        {
            public double refLevelSPL;
            public double attenuation;
        }

        private static readonly AttenuatorSetting reference = new AttenuatorSetting { refLevelSPL = 70, attenuation = 30 };

        public static AttenuatorSetting GetOscillatorAttenuatorSettingForRefLevel(int frequency) => reference;

        public static AttenuatorSetting GetPureToneAttenuatorSettingForRefLevel(int frequency) => reference;

        public static AttenuatorSetting GetNarrowbandAttenuatorSettingForRefLevel(int frequency) => reference;

        public static AttenuatorSetting GetBroadbandAttenuatorSettingForRefLevel() => reference;
    }
}
