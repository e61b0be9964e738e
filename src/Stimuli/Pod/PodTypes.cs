using BGC.Audio.Audiometry;

namespace Stimuli.Pod
{
    /// <summary>
    /// Pod settings, in the order of their two-letter codes (PodManager.TranslateKey); the values
    /// from FirmwareVersion up to MAX must stay contiguous.
    /// </summary>
    public enum PodKey
    {
        FirmwareVersion = 0,
        RightMute,
        LeftMute,
        RightPulsing,
        LeftPulsing,
        RightSource,
        LeftSource,
        RightAttenuation,
        LeftAttenuation,
        RightFilterType,
        LeftFilterType,
        RightPreampGain,
        LeftPreampGain,
        RightFilterFreq,
        LeftFilterFreq,
        SineFreq,
        MicSelect,
        MemoryStoreIndex,
        MemoryStoreValue,
        MemoryAutoIndex,
        SetSync,
        PulsePresentTime,
        PulseMuteTime,
        LowerAttenuationLimit,
        UpperAttenuationLimit,
        SineFreqCal,
        RightFreqCal,
        LeftFreqCal,
        RightVUMeter,
        LeftVUMeter,
        DialCount,
        KeysRead,
        DialReset,
        MAX
    }

    /// <summary>
    /// Audio source of a pod channel, as the byte the pod takes.
    /// </summary>
    public enum PodAudioSource
    {
        Oscillator = 0
    }

    /// <summary>
    /// Pod filter types by the number the pod takes: 0 full range, 1 narrowband, 2 tone. The
    /// paired names are the verification page's. Automatic and above pick the type from the
    /// frequency.
    /// </summary>
    public enum OscillatorFilterType
    {
        FullRange = 0,
        Broadband = FullRange,
        Narrowband = 1,
        PureTone = 2,
        Puretone = PureTone,
        Automatic = 3,
        Default = Automatic,
        MAX = 4
    }

    /// <summary>
    /// What the pod's filters must let through for a stimulus.
    /// </summary>
    public class PresentationConstraints
    {
        public AudiometricCalibration.CalibrationSet calibrationSet;
        public double frequency;
    }

    /// <summary>
    /// The serial connection to a pod (none on this platform).
    /// </summary>
    public interface ISerialPodStream
    {
    }
}
