// Replaces BGC.Audio.StreamAdder: sums streams sample by sample (a mono stream feeds every channel).
using System.Collections.Generic;
using System.Linq;

namespace BGC.Audio
{
    public class StreamAdder : IBGCStream
    {
        private readonly List<IBGCStream> streams;
        private SimpleAudioClip mix;

        public StreamAdder(params IBGCStream[] streams) : this((IEnumerable<IBGCStream>)streams) { }

        public StreamAdder(IEnumerable<IBGCStream> streams)
        {
            this.streams = streams.ToList();
        }

        public void AddStream(IBGCStream stream)
        {
            streams.Add(stream);
            mix = null;
        }

        public int Channels => streams.Count == 0 ? 1 : streams.Max(s => s.Channels);
        public int ChannelSamples => streams.Count == 0 ? 0 : streams.Max(s => s.ChannelSamples);
        public int TotalSamples => Channels * ChannelSamples;
        public float SamplingRate => streams.Count == 0 ? 44100f : streams[0].SamplingRate;

        public int Read(float[] data, int offset, int count) => Mix().Read(data, offset, count);

        public void Reset() => mix?.Reset();

        private SimpleAudioClip Mix()
        {
            if (mix != null) return mix;

            int channels = Channels;
            float[] sum = new float[TotalSamples];
            foreach (IBGCStream stream in streams)
            {
                float[] samples = stream.Cache().Samples;
                int sourceChannels = stream.Channels;
                for (int i = 0; i < samples.Length / sourceChannels; i++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        sum[i * channels + c] += samples[i * sourceChannels + System.Math.Min(c, sourceChannels - 1)];
                    }
                }
            }

            return mix = new SimpleAudioClip(sum, channels, SamplingRate);
        }
    }
}
