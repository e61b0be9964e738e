/*
 * Describes one oscillator tone and assembles it step by step: the nested Builder writes straight
 * into a single OscillatorPresentation. Build sets each present side's Pulsing flag from the pulse
 * count, then returns that same instance. Duration comes either from a plain millisecond value or
 * from the pulse settings, whichever of those Builder calls came last. Sides never given an
 * attenuation stay null.
 */
using BGC.Audio;
using BGC.Audio.Audiometry;

namespace Stimuli.Pod
{
    /// <summary>
    /// A tone from the pod's oscillator: frequency, per-ear attenuation, filters and pulsing.
    /// A side without a stimulus is silent.
    /// </summary>
    public class OscillatorPresentation
    {
        public class ChannelStimulus
        {
            public double Attenuation { get; set; }
            public bool Pulsing { get; set; }
        }

        public double Frequency { get; private set; }
        public ChannelStimulus LeftStimulus { get; private set; }
        public ChannelStimulus RightStimulus { get; private set; }
        public OscillatorFilterType LeftFilterType { get; private set; } = OscillatorFilterType.Default;
        public OscillatorFilterType RightFilterType { get; private set; } = OscillatorFilterType.Default;
        /// <summary>
        /// Example with 3 pulses of 200 ms and a 100 ms mute: DurationMS = 3*200 + 2*100 = 800 ms,
        /// since the last pulse has no trailing mute.
        /// </summary>
        public int PulsePresentTimeMS { get; private set; }
        public int PulseMuteTimeMS { get; private set; }
        public int PulseCount { get; private set; }
        /// <summary>
        /// Plain duration, read only when PulseCount is zero or less.
        /// </summary>
        private int durationMS;

        /// <summary>
        /// Pulses take their present times plus the mute times between them.
        /// </summary>
        public int DurationMS => PulseCount > 0 ? PulseCount * PulsePresentTimeMS + (PulseCount - 1) * PulseMuteTimeMS : durationMS;

        public class Builder
        {
            /// <summary>
            /// Every builder call mutates this one object, so calls made after Build still change a
            /// presentation already returned.
            /// </summary>
            private readonly OscillatorPresentation presentation = new OscillatorPresentation();

            public Builder(double frequency)
            {
                presentation.Frequency = frequency;
            }

            /// <summary>
            /// Setting a plain duration zeroes PulseCount, so a later DurationMS call cancels any
            /// earlier Pulse call.
            /// </summary>
            public Builder DurationMS(int durationMS)
            {
                presentation.durationMS = durationMS;
                presentation.PulseCount = 0;
                return this;
            }

            /// <summary>
            /// Pulse leaves the plain duration untouched, but a count above zero overrides it in
            /// DurationMS; a count of zero or less behaves as unpulsed.
            /// </summary>
            public Builder Pulse(int presentTimeMS, int muteTimeMS, int count)
            {
                presentation.PulsePresentTimeMS = presentTimeMS;
                presentation.PulseMuteTimeMS = muteTimeMS;
                presentation.PulseCount = count;
                return this;
            }

            /// <summary>
            /// Any channel other than Right sets the left side, and any other than Left sets the
            /// right, so Both sets the two. Each call replaces that side's ChannelStimulus.
            /// </summary>
            public Builder Attenuation(AudioChannel channel, double attenuation)
            {
                if (channel != AudioChannel.Right)
                {
                    presentation.LeftStimulus = new ChannelStimulus { Attenuation = attenuation };
                }
                if (channel != AudioChannel.Left)
                {
                    presentation.RightStimulus = new ChannelStimulus { Attenuation = attenuation };
                }
                return this;
            }

            /// <summary>
            /// Sets each side's attenuation from the active calibration profile.
            /// </summary>
            public Builder LevelSPL(AudioChannel channel, double levelSPL)
            {
                // Unlike Attenuation, a side is set only for Both or that exact side, each with
                // its own calibrated estimate at the constructor's frequency.
                foreach (AudioChannel side in new[] { AudioChannel.Left, AudioChannel.Right })
                {
                    if (channel == AudioChannel.Both || channel == side)
                    {
                        Attenuation(side, AudiometricCalibration.EstimateOscillatorAttenuation(
                            AudiometricCalibration.Source.ActiveProfile, presentation.Frequency, levelSPL, side));
                    }
                }
                return this;
            }

            public Builder LeftFilterType(OscillatorFilterType filterType)
            {
                presentation.LeftFilterType = filterType;
                return this;
            }

            public Builder RightFilterType(OscillatorFilterType filterType)
            {
                presentation.RightFilterType = filterType;
                return this;
            }

            public OscillatorPresentation Build()
            {
                // Build must follow the attenuation calls, since only stimuli present at this
                // point get the flag.
                bool pulsing = presentation.PulseCount > 0;
                if (presentation.LeftStimulus != null)
                {
                    presentation.LeftStimulus.Pulsing = pulsing;
                }
                if (presentation.RightStimulus != null)
                {
                    presentation.RightStimulus.Pulsing = pulsing;
                }
                return presentation;
            }
        }
    }
}
