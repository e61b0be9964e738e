// Replaces the BGC.Audio stream extensions the app calls (caching, level, windowing, padding, channels).
using System;
using System.Linq;

namespace BGC.Audio
{
    public static class StreamExtensions
    {
        /// <summary>Default RMS that StandardizeRMS scales to.</summary>
        public const double StandardRMS = 0.05;

        /// <summary>Rewinds the stream and reads all of it into a clip.</summary>
        public static SimpleAudioClip Cache(this IBGCStream stream)
        {
            if (stream is SimpleAudioClip clip) return new SimpleAudioClip(clip.Samples, clip.Channels, clip.SamplingRate);

            stream.Reset();
            float[] samples = new float[stream.TotalSamples];
            int read = 0;
            int count;
            while (read < samples.Length && (count = stream.Read(samples, read, samples.Length - read)) > 0)
            {
                read += count;
            }

            return new SimpleAudioClip(samples, stream.Channels, stream.SamplingRate);
        }

        /// <summary>Duration in seconds.</summary>
        public static double Duration(this IBGCStream stream) => stream.ChannelSamples / (double)stream.SamplingRate;

        /// <summary>Scales the stream so that its RMS over all channels is rms.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms = StandardRMS)
        {
            float[] samples = stream.Cache().Samples;
            double current = Math.Sqrt(samples.Sum(x => (double)x * x) / samples.Length);
            return Map(stream, samples, x => (float)(x * rms / current));
        }

        /// <summary>Level in dB SPL that an RMS of 1 (full scale) presents at.</summary>
        private const double FullScaleLevel = 90.0;

        /// <summary>
        /// Scales the stream so its loudest channel has the RMS of presentationLevel dB SPL
        /// (RMS 10^((level - FullScaleLevel) / 20)); the channels keep their ratio. Silence stays silent.
        /// </summary>
        public static IBGCStream Normalize(this IBGCStream stream, double presentationLevel)
        {
            SimpleAudioClip clip = stream.Cache();
            double loudest = 0.0;
            for (int c = 0; c < clip.Channels; c++)
            {
                double sum = 0.0;
                for (int i = c; i < clip.Samples.Length; i += clip.Channels)
                {
                    sum += (double)clip.Samples[i] * clip.Samples[i];
                }

                loudest = Math.Max(loudest, Math.Sqrt(sum / clip.ChannelSamples));
            }

            if (loudest == 0.0) return clip;
            double factor = Math.Pow(10.0, (presentationLevel - FullScaleLevel) / 20.0) / loudest;
            return Map(clip, clip.Samples, x => (float)(x * factor));
        }

        /// <summary>Fades the first and last smoothingSamples of each channel in and out with the window's halves.</summary>
        public static IBGCStream Window(this IBGCStream stream, Windowing.Function function, int smoothingSamples)
        {
            SimpleAudioClip clip = stream.Cache();
            float[] samples = (float[])clip.Samples.Clone();
            int frames = clip.ChannelSamples;
            int length = Math.Min(smoothingSamples, frames / 2);
            for (int i = 0; i < length; i++)
            {
                float factor = (float)(0.5 * (1.0 - Math.Cos(Math.PI * i / length)));
                for (int c = 0; c < clip.Channels; c++)
                {
                    samples[i * clip.Channels + c] *= factor;
                    samples[(frames - 1 - i) * clip.Channels + c] *= factor;
                }
            }

            return new SimpleAudioClip(samples, clip.Channels, clip.SamplingRate);
        }

        /// <summary>Pads the stream with silence before and after.</summary>
        public static IBGCStream Center(this IBGCStream stream, int preSamples, int postSamples)
        {
            SimpleAudioClip clip = stream.Cache();
            float[] samples = new float[clip.Samples.Length + (preSamples + postSamples) * clip.Channels];
            Array.Copy(clip.Samples, 0, samples, preSamples * clip.Channels, clip.Samples.Length);
            return new SimpleAudioClip(samples, clip.Channels, clip.SamplingRate);
        }

        /// <summary>Copies a mono stream to every one of channels channels.</summary>
        public static IBGCStream UpChannel(this IBGCStream stream, int channels)
        {
            float[] mono = stream.Cache().Samples;
            float[] samples = new float[mono.Length * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = mono[i / channels];
            }

            return new SimpleAudioClip(samples, channels, stream.SamplingRate);
        }

        /// <summary>Mono becomes stereo; a stereo stream is returned as it is.</summary>
        public static IBGCStream SafeStereoUpChannel(this IBGCStream stream) =>
            stream.Channels == 1 ? stream.UpChannel(2) : stream;

        /// <summary>Scales the whole stream down, when its peak exceeds 1, so it fits in [-1, 1].</summary>
        public static IBGCStream SlowRangeFitter(this IBGCStream stream)
        {
            float[] samples = stream.Cache().Samples;
            float peak = samples.Length == 0 ? 0f : samples.Max(Math.Abs);
            return peak > 1f ? Map(stream, samples, x => x / peak) : new SimpleAudioClip(samples, stream.Channels, stream.SamplingRate);
        }

        internal static SimpleAudioClip Map(IBGCStream stream, float[] samples, Func<float, float> function) =>
            new SimpleAudioClip(samples.Select(function).ToArray(), stream.Channels, stream.SamplingRate);
    }
}
