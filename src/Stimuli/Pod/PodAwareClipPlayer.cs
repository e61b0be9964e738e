using System;
using System.Threading.Tasks;
using BGC.Audio;
using Stimuli.Audio;

namespace Stimuli.Pod
{
    /// <summary>
    /// Clip player for presentations meant for the pod. Without an initialized pod (always, on
    /// this platform) attenuations are applied to the samples and oscillator tones are
    /// synthesized, and everything plays through the engine's audio out.
    /// The Async methods return when playback ends, or at once when waitForEnd is false.
    /// </summary>
    public class PodAwareClipPlayer : RALNOFENClipPlayer
    {
        private const int SamplingRate = 44100;

        /// <summary>
        /// Skips the wait for the pod's switching latency; there is no pod to wait for here.
        /// </summary>
        public bool IgnorePodLatency { get; set; }

        public Task PlayStreamAsync(IBGCStream stream, bool waitForEnd = true)
        {
            PlayStream(stream);
            return waitForEnd ? WaitForEndAsync() : Task.CompletedTask;
        }

        public Task PlayStreamWithAttenuationAsync(IBGCStream stream, double leftAttenuation, double rightAttenuation, bool waitForEnd = true)
        {
            SimpleAudioClip clip = stream.Cache();
            int frames = clip.ChannelSamples;
            float leftGain = (float)Math.Pow(10, -leftAttenuation / 20);
            float rightGain = (float)Math.Pow(10, -rightAttenuation / 20);
            float[] samples = new float[2 * frames];
            for (int i = 0; i < frames; i++)
            {
                // A mono stream feeds both ears.
                samples[2 * i] = leftGain * clip.Samples[i * clip.Channels];
                samples[2 * i + 1] = rightGain * clip.Samples[i * clip.Channels + clip.Channels - 1];
            }
            return PlayStreamAsync(new SimpleAudioClip(samples, 2, clip.SamplingRate), waitForEnd);
        }

        /// <summary>
        /// Synthesizes the oscillator's tone: full scale less each side's attenuation, gated by the
        /// pulse times; a side without a stimulus is silent.
        /// </summary>
        public Task PlayOscillatorStimulusAsync(OscillatorPresentation presentation, bool waitForEnd = true)
        {
            double amplitude = WaveUtility.ZeroDBFSRMS * Math.Sqrt(2);
            double left = presentation.LeftStimulus == null ? 0 : amplitude * Math.Pow(10, -presentation.LeftStimulus.Attenuation / 20);
            double right = presentation.RightStimulus == null ? 0 : amplitude * Math.Pow(10, -presentation.RightStimulus.Attenuation / 20);
            int frames = (int)((long)presentation.DurationMS * SamplingRate / 1000);
            int cycle = (presentation.PulsePresentTimeMS + presentation.PulseMuteTimeMS) * SamplingRate / 1000;
            int present = presentation.PulsePresentTimeMS * SamplingRate / 1000;

            float[] samples = new float[2 * frames];
            for (int i = 0; i < frames; i++)
            {
                if (presentation.PulseCount > 0 && i % cycle >= present)
                {
                    continue;
                }
                double value = Math.Sin(2 * Math.PI * presentation.Frequency * i / SamplingRate);
                samples[2 * i] = (float)(left * value);
                samples[2 * i + 1] = (float)(right * value);
            }
            return PlayStreamAsync(new SimpleAudioClip(samples, 2, SamplingRate), waitForEnd);
        }

        public Task StopAsync()
        {
            Stop(false);
            return Task.CompletedTask;
        }

        private async Task WaitForEndAsync()
        {
            while (IsPlaying)
            {
                await Task.Delay(10);
            }
        }
    }
}
