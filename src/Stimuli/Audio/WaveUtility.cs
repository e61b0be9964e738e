namespace Stimuli.Audio
{
    public static class WaveUtility
    {
        /// <summary>
        /// RMS of a full-scale sine (0 dB FS): 1 / sqrt(2).
        /// </summary>
        public const double ZeroDBFSRMS = 0.70710678118654752;
    }
}
