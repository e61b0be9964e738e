// Replaces BGC.Audio.SimpleAudioClip: a stream over a fixed array of interleaved samples.
using System;

namespace BGC.Audio
{
    public class SimpleAudioClip : IBGCStream
    {
        public float[] Samples { get; }
        public int Channels { get; }
        public float SamplingRate { get; }
        public int TotalSamples => Samples.Length;
        public int ChannelSamples => Samples.Length / Channels;

        private int position;

        public SimpleAudioClip(float[] samples, int channels = 1, float samplingRate = 44100f)
        {
            Samples = samples;
            Channels = channels;
            SamplingRate = samplingRate;
        }

        public int Read(float[] data, int offset, int count)
        {
            int copied = Math.Max(0, Math.Min(count, Samples.Length - position));
            Array.Copy(Samples, position, data, offset, copied);
            position += copied;
            return copied;
        }

        public void Reset() => position = 0;
    }
}
