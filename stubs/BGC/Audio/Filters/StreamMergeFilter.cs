// Replaces BGC.Audio.Filters.StreamMergeFilter: interleaves mono streams into one multichannel stream.
using System.Linq;

namespace BGC.Audio.Filters
{
    public class StreamMergeFilter : SimpleAudioClip
    {
        public StreamMergeFilter(IBGCStream[] streams)
            : base(Merge(streams.Select(s => s.Cache().Samples).ToArray()), streams.Length, streams[0].SamplingRate)
        {
        }

        private static float[] Merge(float[][] channels)
        {
            int frames = channels.Max(c => c.Length);
            float[] samples = new float[frames * channels.Length];
            for (int c = 0; c < channels.Length; c++)
            {
                for (int i = 0; i < channels[c].Length; i++)
                {
                    samples[i * channels.Length + c] = channels[c][i];
                }
            }

            return samples;
        }
    }
}
