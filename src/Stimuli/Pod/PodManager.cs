using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.Mathematics;
using BGC.UI.Avatar.DrHear;
using BGC.UI.Frames;
using UnityEngine;

namespace Stimuli.Pod
{
    /// <summary>
    /// Static utility class that acts as a wrapper to communicate with a pod using real requests or mock a pod that isn't
    /// really connected.
    /// </summary>
    /// <remarks>
    /// Data amounts related to pod settings.
    ///   Audio sources: byte (0, 1)
    ///   Right/Left attenuation: byte (0 to 1599).
    ///       Hundredths point must not be more than 9, and values that are multiples of 100 go from 0 to 16.
    ///   Right/Left preamp gain: byte (-48 to 20)
    ///       Values goes from -9 to 12, -20, -12, and then -4, 0, and 4.
    ///   Filter: byte (0, 1, 2). 0: Wid, 1: Nar, 2: Tone
    ///   Filter frequencies: uint16? (100 Hz - 18,000 Hz).
    ///       Filters must not be more than 99.
    /// </remarks>
    public static class PodManager
    {
        /// <summary>
        /// The return value for initializing.
        /// </summary>
        public enum InitializeResult
        {
            Success,
            NoPairedPodFound,
            PairedPodServiceError,
            PairedPodCouldNotConnect,
            ComPortFailed,
            InternalError,
        }

        /// <summary>
        /// True only once a stream has been assigned; every Prepare and Set method below returns
        /// early while this is false, so on this platform they add nothing to a batch.
        /// </summary>
        public static bool Initialized => podStream != null;

        /// <summary>
        /// Reverse of TranslateKey(PodKey), filled once by PopulateDictionary so device codes can
        /// be turned back into keys.
        /// </summary>
        private static readonly Dictionary<string, PodKey> podKeyDeserializationDict = new();
        private static SerialPodStream podStream = null;
        /// <summary>
        /// Indexed by the filter type number, so the order must match 0, 1 and 2 as used in the
        /// filter type values.
        /// </summary>
        public static int[] FILTER_TYPE_GAIN = new int[3] { 0, -4, -26 };
        /// <summary>
        /// Value written by SetGainToMinimum for both preamp gain keys.
        /// </summary>
        public static int minimunGain = -40;

        /// <summary>
        /// Unknown results are logged and give an empty string, so callers still get text to show.
        /// </summary>
        public static string InitializeResultDescription(InitializeResult result)
        {
            switch (result)
            {
                case InitializeResult.Success:
                    return "Succesfully connected to the pod.";
                case InitializeResult.NoPairedPodFound:
                    return "Could not find a paired pod.";
                case InitializeResult.PairedPodServiceError:
                    return "Unexpected error when inspecting the pod connection.\n\nTry unpairing and pairing it again.";
                case InitializeResult.PairedPodCouldNotConnect:
                    return "Could not connect to the pod.\n\nCheck if the pod is on and try again.";
                case InitializeResult.ComPortFailed:
                    return "Failed to connect to the pod serial port.";
                case InitializeResult.InternalError:
                    return "Unexpected error while connecting to the Pod.\n\nTry unpairing and pairing it again.";
                default:
                    Debug.LogError($"Unexpected result: {result}");
                    return "";
            }
        }

        /// <summary>
        /// Gets the serial port names available for the pod. None are available on this platform.
        /// </summary>
        public static string[] GetPorts()
        {
            return Array.Empty<string>();
        }

        /// <summary>
        /// Initializes this class. Pod integration is not supported on this platform.
        /// </summary>
        public static async Task<InitializeResult> Initialize()
        {
            // Runs before the platform check so TranslateKey(string) works even though no stream
            // is ever created here.
            PopulateDictionary();

            Debug.LogError("Current Platform does not support Pod Integration.");
            // Always reports failure on this platform, which leaves podStream null and Initialized
            // false.
            return InitializeResult.NoPairedPodFound;
        }

        public static void Release()
        {
        }

        /// <summary>
        /// Returns a reference to the stream created in the Initialize method.
        /// </summary>
        public static ISerialPodStream PodStream()
        {
            // Null until a stream is assigned, so callers must check Initialized first.
            return podStream;
        }

        private static void PopulateDictionary()
        {
            // Don't Repopulate
            if (podKeyDeserializationDict.Count > 0)
            {
                return;
            }

            // Relies on PodKey values being contiguous from FirmwareVersion up to MAX; every key
            // in that range needs a distinct code in TranslateKey, or Add throws on a duplicate.
            for (PodKey value = PodKey.FirmwareVersion; value < PodKey.MAX; value++)
            {
                podKeyDeserializationDict.Add(TranslateKey(value), value);
            }
        }

        /// <summary>
        /// Doesn't wait for a response.
        /// </summary>
        public static Task DumpInfoAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets any combination of the left or right mute state.
        /// </summary>
        public static Task SetMuteStateAsync(AudioChannel channel, bool mute)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Doesn't wait for a response at all.
        /// </summary>
        public static Task UpdatePodValueAsync(PodKey key, int value)
        {
            return Task.CompletedTask;
        }

        public static PodStateBatchUpdater CreateBatchUpdater()
        {
            // The updater holds whatever stream exists now, which may be null before
            // initialization.
            return new PodStateBatchUpdater(podStream);
        }

        public static void PrepareFilters(this PodStateBatchUpdater batchUpdater, AudioChannel channel, PresentationConstraints constraints)
        {
            // A null constraints object falls through to broadband, so the frequency is read only
            // when constraints is known to be non-null.
            switch (constraints?.calibrationSet ?? AudiometricCalibration.CalibrationSet.Broadband)
            {
                case AudiometricCalibration.CalibrationSet.Tone:
                    PrepareToneFilter(batchUpdater, channel, constraints.frequency);
                    break;
                case AudiometricCalibration.CalibrationSet.Narrowband:
                    PrepareNarrowbandFilter(batchUpdater, channel, constraints.frequency);
                    break;
                case AudiometricCalibration.CalibrationSet.Broadband:
                    PrepareBroadbandFilter(batchUpdater, channel);
                    break;
                case AudiometricCalibration.CalibrationSet.Incalculable:
                default:
                    // This path can still dereference constraints if an unexpected set arrives;
                    // after logging it falls back to broadband.
                    Debug.LogError($"Unexpected CalibrationSet: {constraints.calibrationSet}");
                    goto case AudiometricCalibration.CalibrationSet.Broadband;
            }
        }

        public static void PrepareToneFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency)
        {
            if (!Initialized)
            {
                return;
            }


            // The cast truncates toward zero, so 999.9 Hz becomes 999.
            int trueFrequency = (int)frequency;

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                bool changedLeftFilterType = false;

                if (podStream.LeftFilterType != (int)OscillatorFilterType.PureTone)
                {
                    // Changing filter type to 2
                    changedLeftFilterType = true;

                    // 2 is the tone filter type, per the filter numbering in the class remarks.
                    batchUpdater.Add(PodKey.LeftFilterType, (int)OscillatorFilterType.PureTone);
                }

                // The frequency is sent again whenever the type changes, even when the cached
                // frequency already matches, so the new filter gets it explicitly.
                if (changedLeftFilterType || podStream.LeftFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, trueFrequency);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                bool changedRightFilterType = false;

                if (podStream.RightFilterType != (int)OscillatorFilterType.PureTone)
                {
                    changedRightFilterType = true;

                    batchUpdater.Add(PodKey.RightFilterType, (int)OscillatorFilterType.PureTone);
                }

                if (changedRightFilterType || podStream.RightFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, trueFrequency);
                }
            }
        }

        public static void PrepareNarrowbandFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency)
        {
            if (!Initialized)
            {
                return;
            }

            // Truncates, for example 1000.7 Hz becomes 1000.
            int trueFrequency = (int)frequency;

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                bool changedLeftFilterType = false;

                if (podStream.LeftFilterType != (int)OscillatorFilterType.Narrowband)
                {
                    // Changing filter type to 1
                    changedLeftFilterType = true;
                    batchUpdater.Add(PodKey.LeftFilterType, (int)OscillatorFilterType.Narrowband);
                }

                if (changedLeftFilterType || podStream.LeftFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, trueFrequency);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                bool changedRightFilterType = false;

                if (podStream.RightFilterType != (int)OscillatorFilterType.Narrowband)
                {
                    // Changing filter type to 1
                    changedRightFilterType = true;
                    batchUpdater.Add(PodKey.RightFilterType, (int)OscillatorFilterType.Narrowband);
                }

                if (changedRightFilterType || podStream.RightFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, trueFrequency);
                }
            }
        }

        public static void PrepareBroadbandFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel)
        {
            if (!Initialized)
            {
                return;
            }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                // Broadband sets only the type, because a full range filter takes no frequency.
                if (podStream.LeftFilterType != (int)OscillatorFilterType.FullRange)
                {
                    batchUpdater.Add(PodKey.LeftFilterType, (int)OscillatorFilterType.FullRange);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightFilterType != (int)OscillatorFilterType.FullRange)
                {
                    batchUpdater.Add(PodKey.RightFilterType, (int)OscillatorFilterType.FullRange);
                }
            }
        }

        /// <summary>
        /// If the state is already correct, The batch item is omitted.
        /// </summary>
        public static void SetPulsing(this PodStateBatchUpdater batchUpdater, AudioChannel channel, bool pulsing)
        {
            if (!Initialized)
            {
                return;
            }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftPulsing != pulsing)
                {
                    batchUpdater.Add(PodKey.LeftPulsing, pulsing);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightPulsing != pulsing)
                {
                    batchUpdater.Add(PodKey.RightPulsing, pulsing);
                }
            }
        }

        /// <summary>
        /// If the state is already correct, The batch item is omitted.
        /// </summary>
        public static void SetAttenuation(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double attenuation)
        {
            if (!Initialized)
            {
                return;
            }

            // A Jump from 100.5 to 100.69 causes the number to be too long. I suspect the real power is limited to incremental jumps of .Some measurement amount.
            // 100.5 to 100.7 should result in a '101', which brings us back down to 100.3 which is acceptable base on the playthrough of real hardware

            int trueAttenuation = GeneralMath.Clamp((int)Math.Round(attenuation * 10), 0, 1599); // INPUT BECOMES WHOLE NUMBER!! (0 - 1599 === 0dB to -159.9dB)

            // NaN survives the rounding, so the result is forced to 1599, the quietest setting.
            if (double.IsNaN(attenuation)) //Nan is invalid pod value
            {
                trueAttenuation = 1599;
            }

            // Each side is compared with its own cached value, so one side already at the target
            // does not suppress the other.
            if (podStream.LeftAttenuation != trueAttenuation)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftAttenuation, trueAttenuation);
                }
            }

            if (podStream.RightAttenuation != trueAttenuation)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightAttenuation, trueAttenuation);
                }
            }
        }

        /// <summary>
        /// If the state is already correct, The batch item is omitted.
        /// </summary>
        public static void SetPreAmpGain(this PodStateBatchUpdater batchUpdater, AudioChannel channel, int gain)
        {
            if (!Initialized)
            {
                return;
            }

            // Gain is written as given, with no clamping to the preamp range listed in the class
            // remarks.
            if (podStream.GetValue(PodKey.LeftPreampGain) != gain)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, gain);
                }
            }

            if (podStream.GetValue(PodKey.RightPreampGain) != gain)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, gain);
                }
            }

        }

        /// <summary>
        /// Set last increment possible. Should not be used for sweeps
        /// </summary>
        public static void SetGainToMinimum(this PodStateBatchUpdater batchUpdater, AudioChannel channel)
        {
            if (!Initialized)
            {
                return;
            }

            int trueGain = minimunGain;

            if (podStream.GetValue(PodKey.LeftPreampGain) != trueGain)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, trueGain);
                }
            }

            if (podStream.GetValue(PodKey.RightPreampGain) != trueGain)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, trueGain);
                }
            }
        }

        public static void SetGain(this PodStateBatchUpdater batchUpdater, AudioChannel channel, int gain)
        {
            if (!Initialized)
            {
                return;
            }

            int trueGain = gain;

            if (podStream.GetValue(PodKey.LeftPreampGain) != trueGain)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, trueGain);
                }
            }

            if (podStream.GetValue(PodKey.RightPreampGain) != trueGain)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, trueGain);
                }
            }
        }

        /// <summary>
        /// If the state is already correct, The batch item is omitted.
        /// </summary>
        public static void SetSource(this PodStateBatchUpdater batchUpdater, AudioChannel channel, PodAudioSource source)
        {
            if (!Initialized)
            {
                return;
            }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftSource != source)
                {
                    batchUpdater.Add(PodKey.LeftSource, (int)source);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightSource != source)
                {
                    batchUpdater.Add(PodKey.RightSource, (int)source);
                }
            }
        }

        public static int GetDefaultFilterTypeForFrequency(int frequency)
        {
            FilterBehavior filterBehavior = AudiometricCalibration.GetCalibrationFilterBehavior();

            if (filterBehavior == FilterBehavior.NarrowbandOnly)
            {
                // Narrowband only always uses narrowband.
                return 1;
            }
            else
            {
                // Every other filter behavior uses narrowband below 9000 Hz and tone from 9000 Hz
                // up; for example 8000 gives 1 and 12000 gives 2.
                return frequency < 9000 ? 1 : 2;
            }
        }

        /// <summary>
        /// Applies any relevant state to the Pod from the parameters, and clears any other settings from left or right filter/expander suite.
        /// This is a very low-level way of defining controlling the channels. In many places, using <code>SetSourceMuting</code> or
        /// <code>SetPodChannelFromPresentation</code> may be prefeered.
        /// </summary>
        public static void SetPodOscillatorFeaturesFromPresentation(this PodStateBatchUpdater batchUpdater, OscillatorPresentation oscillatorPresentation)
        {
            // Each present side is configured; the last argument tells it whether the other side
            // has no stimulus, so that side can be silenced.
            if (oscillatorPresentation.LeftStimulus != null)
            {
                SetPodOscillatorFeatures(
                    batchUpdater,
                    AudioChannel.Left,
                    oscillatorPresentation.Frequency,
                    oscillatorPresentation.LeftStimulus.Attenuation,
                    oscillatorPresentation.LeftStimulus.Pulsing,
                    oscillatorPresentation.PulsePresentTimeMS,
                    oscillatorPresentation.PulseMuteTimeMS,
                    oscillatorPresentation.LeftFilterType,
                    oscillatorPresentation.RightStimulus == null
                );
            }

            if (oscillatorPresentation.RightStimulus != null)
            {

                SetPodOscillatorFeatures(
                    batchUpdater,
                    AudioChannel.Right,
                    oscillatorPresentation.Frequency,
                    oscillatorPresentation.RightStimulus.Attenuation,
                    oscillatorPresentation.RightStimulus.Pulsing,
                    oscillatorPresentation.PulsePresentTimeMS,
                    oscillatorPresentation.PulseMuteTimeMS,
                    oscillatorPresentation.RightFilterType,
                    oscillatorPresentation.LeftStimulus == null
                );
            }
        }

        /// <summary>
        /// Sets the oscillator sine frequency. If the state is already correct, The batch item is omitted.
        /// </summary>
        public static void SetFrequency(this PodStateBatchUpdater batchUpdater, double frequency)
        {
            if (!Initialized)
            {
                return;
            }

            int trueFrequency = (int)frequency;

            if (podStream.SineFreq != trueFrequency)
            {
                batchUpdater.Add(PodKey.SineFreq, trueFrequency);
            }
        }

        /// <summary>
        /// Applies any relevant state to the Pod from the parameters, and clears any other settings from left or right filter/expander suite.
        /// This is a very low-level way of defining controlling the channels. In many places, using <code>SetSourceMuting</code> or
        /// <code>SetPodChannelFromPresentation</code> may be prefeered.
        /// </summary>
        public static void SetPodOscillatorFeatures(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency, double attenuation, bool pulse, int pulsePresentTimeMS, int pulseMuteTimeMS, OscillatorFilterType filterType, bool otherChannelMuted)
        {
            if (!Initialized)
            {
                return;
            }


            int trueFrequency = (int)frequency;

            if (podStream.SineFreq != trueFrequency)
            {
                batchUpdater.Add(PodKey.SineFreq, trueFrequency);
            }

            int trueAttenuation = GeneralMath.Clamp((int)Math.Round(attenuation * 10), 0, 1599); // INPUT BECOMES WHOLE NUMBER!! (0 - 1599 === 0dB to -159.9dB)

            if (double.IsNaN(attenuation))
            {
                trueAttenuation = 1599;
            }

            // Complement of the attenuation, for example 302 gives 1297.
            int truePreampSetting = 1599 - trueAttenuation;

            // Defaults to narrowband. Any type at or above Automatic is chosen from the frequency
            // instead, so enum order matters.
            int trueFilterType = 1; // Needs to be 'nar' or 'tone'

            if (filterType >= OscillatorFilterType.Automatic)
            {
                trueFilterType = GetDefaultFilterTypeForFrequency(trueFrequency);
            }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftSource != PodAudioSource.Oscillator)
                {
                    batchUpdater.Add(PodKey.LeftSource, (int)PodAudioSource.Oscillator);
                }

                // Read here but not used for any batch entry in this method.
                int currentPodPreampGain = podStream.LeftPreampGain;

                int currentPodGetAttenuation = podStream.LeftAttenuation;

                if (podStream.LeftPulsing != pulse)
                {
                    batchUpdater.Add(PodKey.LeftPulsing, pulse ? 1 : 0);
                }

                bool changedLeftFilterType = false;

                if (podStream.LeftFilterType != trueFilterType)
                {
                    changedLeftFilterType = true;
                    batchUpdater.Add(PodKey.LeftFilterType, trueFilterType);
                }

                // Because I changed the filter type, I need to set the frequency. This happens anyway in tone.
                if (changedLeftFilterType || podStream.LeftFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, trueFrequency);
                }

                // Clear the other channel from having settings, ONLY if we're looking at the left channel in that situation.
                if ((channel == AudioChannel.Left) && otherChannelMuted)
                {
                    // if the AudioChannel that isn't being used has anything other than the correct filer's type or freq, then set it to the correct thing.
                    if (podStream.RightSource != PodAudioSource.Oscillator)
                    {
                        batchUpdater.Add(PodKey.RightSource, (int)PodAudioSource.Oscillator);
                    }

                    // 1599 is the largest attenuation value, so this side produces no sound.
                    if (podStream.RightAttenuation != 1599) //completely silent
                    {
                        batchUpdater.Add(PodKey.RightAttenuation, 1599);
                    }

                    if (podStream.RightPulsing == true)
                    {
                        batchUpdater.Add(PodKey.RightPulsing, false);
                    }

                    bool changedRightFilterType = false;

                    if (podStream.RightFilterType != trueFilterType)
                    {
                        changedRightFilterType = true;
                        batchUpdater.Add(PodKey.RightFilterType, trueFilterType);
                    }

                    if (changedRightFilterType || podStream.RightFilterFreq != trueFrequency)
                    {
                        batchUpdater.Add(PodKey.RightFilterFreq, trueFrequency);
                    }
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightSource != PodAudioSource.Oscillator)
                {
                    batchUpdater.Add(PodKey.RightSource, (int)PodAudioSource.Oscillator);
                }

                int currentPodPreampGain = podStream.RightPreampGain;

                int currentPodGetAttenuation = podStream.RightAttenuation;

                if (podStream.RightPulsing != pulse)
                {
                    batchUpdater.Add(PodKey.RightPulsing, pulse ? 1 : 0);
                }

                bool changedRightFilterType = false;

                if (podStream.RightFilterType != trueFilterType)
                {
                    changedRightFilterType = true;
                    batchUpdater.Add(PodKey.RightFilterType, trueFilterType);
                }

                // Because I changed the filter type, I need to set the frequency. This happens anyway in tone.
                if (changedRightFilterType || podStream.RightFilterFreq != trueFrequency)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, trueFrequency);
                }

                // Clear the other channel from having settings, ONLY if we're looking at the right channel in that situation.
                if ((channel == AudioChannel.Right) && otherChannelMuted)
                {
                    // if the AudioChannel that isn't being used has anything other than the correct filer's type or freq, then set it to the correct thing.
                    if (podStream.LeftSource != PodAudioSource.Oscillator)
                    {
                        batchUpdater.Add(PodKey.LeftSource, (int)PodAudioSource.Oscillator);
                    }

                    if (podStream.LeftAttenuation != 1599) //completely silent
                    {
                        batchUpdater.Add(PodKey.LeftAttenuation, 1599);
                    }

                    if (podStream.LeftPulsing == true)
                    {
                        batchUpdater.Add(PodKey.LeftPulsing, false);
                    }

                    bool changedLeftFilterType = false;

                    if (podStream.LeftFilterType != trueFilterType)
                    {
                        changedLeftFilterType = true;
                        batchUpdater.Add(PodKey.LeftFilterType, trueFilterType);
                    }

                    if (changedLeftFilterType || podStream.LeftFilterFreq != trueFrequency)
                    {
                        batchUpdater.Add(PodKey.LeftFilterFreq, trueFrequency);
                    }
                }
            }

            const int MAX_PULSE_TIME_MS = 10000;

            // Zero or a negative time leaves the device's current pulse timing unchanged.
            if (pulsePresentTimeMS > 0)
            {
                // Durations are sent in units of 10 ms: 250 ms gives 25. The result is clamped to
                // 20 through 1000, so 100 ms becomes 20 and 15000 ms becomes 1000.
                int trueMsOn = (int)Math.Round((double)pulsePresentTimeMS / 10);
                trueMsOn = GeneralMath.Clamp(trueMsOn, 20, MAX_PULSE_TIME_MS / 10);

                if (podStream.PulsePresentTime != trueMsOn)
                {
                    batchUpdater.Add(PodKey.PulsePresentTime, trueMsOn);
                }
            }

            if (pulseMuteTimeMS > 0)
            {
                int trueMsOff = (int)Math.Round((double)pulseMuteTimeMS / 10);
                trueMsOff = GeneralMath.Clamp(trueMsOff, 20, MAX_PULSE_TIME_MS / 10);

                if (podStream.PulseMuteTime != trueMsOff)
                {
                    batchUpdater.Add(PodKey.PulseMuteTime, trueMsOff);
                }
            }
        }

        public static int GetValue(PodKey key)
        {
            // Returns 0 before initialization, which cannot be told apart from a real zero
            // reading.
            if (!Initialized)
            {
                return 0;
            }

            return podStream.GetValue(key);
        }

        /// <summary>
        /// A mapping from a symbolic name which is more excpressiv, to the actual non-communicative command that gets sent to the physical device.
        /// </summary>
        public static string TranslateKey(PodKey key)
        {
            // Two letter codes: L or R for the side, then the setting. Each code must be unique,
            // because PopulateDictionary inverts this table.
            switch (key)
            {
                case PodKey.FirmwareVersion:
                    return "FV";
                case PodKey.RightMute:
                    return "RM";
                case PodKey.LeftMute:
                    return "LM";
                case PodKey.RightPulsing:
                    return "RP";
                case PodKey.LeftPulsing:
                    return "LP";
                case PodKey.RightSource:
                    return "RS";
                case PodKey.LeftSource:
                    return "LS";
                case PodKey.RightAttenuation:
                    return "RA";
                case PodKey.LeftAttenuation:
                    return "LA";
                case PodKey.RightFilterType:
                    return "RT";
                case PodKey.LeftFilterType:
                    return "LT";
                case PodKey.RightPreampGain:
                    return "RG";
                case PodKey.LeftPreampGain:
                    return "LG";
                case PodKey.RightFilterFreq:
                    return "RF";
                case PodKey.LeftFilterFreq:
                    return "LF";
                case PodKey.SineFreq:
                    return "SF";
                case PodKey.MicSelect:
                    return "MS";
                case PodKey.MemoryStoreIndex:
                    return "MI";
                case PodKey.MemoryStoreValue:
                    return "MV";
                case PodKey.MemoryAutoIndex:
                    return "MA";
                case PodKey.SetSync:
                    return "SS";
                case PodKey.PulsePresentTime:
                    return "PP";
                case PodKey.PulseMuteTime:
                    return "PM";
                case PodKey.LowerAttenuationLimit:
                    return "LL";
                case PodKey.UpperAttenuationLimit:
                    return "UL";
                case PodKey.SineFreqCal:
                    return "SC";
                case PodKey.RightFreqCal:
                    return "RC";
                case PodKey.LeftFreqCal:
                    return "LC";
                case PodKey.RightVUMeter:
                    return "RV";
                case PodKey.LeftVUMeter:
                    return "LV";
                case PodKey.DialCount:
                    return "DC";
                case PodKey.KeysRead:
                    return "KR";
                case PodKey.DialReset:
                    return "DR";
                default:
                    Debug.LogError($"Unexpected Podkey: {key}");
                    // An empty code reaching PopulateDictionary would be added as a key, and a
                    // second one would make Add throw.
                    return "";
            }
        }

        /// <summary>
        /// Returns key data, if the string turns out to be unhandled, show an error message and set the erroneous key to a MAX value.
        /// </summary>
        public static PodKey TranslateKey(string key)
        {
            if (podKeyDeserializationDict.TryGetValue(key, out PodKey value))
            {
                return value;
            }

            Debug.LogError("Unexpected Podkey: " + key);
            // MAX marks an unknown code; callers must check for it before using the key.
            return PodKey.MAX;
        }
    }
}
