// Replaces the BGC.Audio.Filters extensions the app calls (channel isolation and splitting, clipping, caching).
namespace BGC.Audio.Filters
{
    public static class ChannelFilters
    {
        /// <summary>The given channel as a mono stream.</summary>
        public static IBGCStream IsolateChannel(this IBGCStream stream, int channel)
        {
            SimpleAudioClip clip = stream.Cache();
            float[] samples = new float[clip.ChannelSamples];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = clip.Samples[i * clip.Channels + channel];
            }

            return new SimpleAudioClip(samples, 1, clip.SamplingRate);
        }

        /// <summary>Returns the first channel; the second (or the first again, for mono) comes out in other.</summary>
        public static IBGCStream Split(this IBGCStream stream, out IBGCStream other)
        {
            other = stream.IsolateChannel(System.Math.Min(1, stream.Channels - 1));
            return stream.IsolateChannel(0);
        }

        /// <summary>Limits every sample to [-1, 1].</summary>
        public static IBGCStream HardClip(this IBGCStream stream) =>
            StreamExtensions.Map(stream, stream.Cache().Samples, x => System.Math.Clamp(x, -1f, 1f));

        /// <summary>The stream read once into memory.</summary>
        public static IBGCStream StreamCache(this IBGCStream stream) => stream.Cache();
    }
}
