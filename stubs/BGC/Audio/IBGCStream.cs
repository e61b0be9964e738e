// Replaces BGC.Audio.IBGCStream: a stream of interleaved float samples.
namespace BGC.Audio
{
    public interface IBGCStream
    {
        int Channels { get; }

        /// <summary>Samples over all channels (ChannelSamples * Channels).</summary>
        int TotalSamples { get; }

        /// <summary>Samples in each channel.</summary>
        int ChannelSamples { get; }

        float SamplingRate { get; }

        /// <summary>Copies up to count interleaved samples into data; returns how many were copied.</summary>
        int Read(float[] data, int offset, int count);

        /// <summary>Rewinds the stream to its start.</summary>
        void Reset();
    }
}
