// Replaces BGC.Audio.WaveEncoding: reads and writes 16-bit PCM WAV files.
using System;
using System.IO;
using System.Text;

namespace BGC.Audio
{
    public static class WaveEncoding
    {
        public static bool LoadBGCStream(string filepath, out IBGCStream stream)
        {
            stream = null;
            if (!File.Exists(filepath)) return false;

            using BinaryReader reader = new BinaryReader(File.OpenRead(filepath));
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") return false;
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") return false;

            int channels = 0, samplingRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (chunk == "fmt ")
                {
                    reader.ReadInt16();
                    channels = reader.ReadInt16();
                    samplingRate = reader.ReadInt32();
                }
                else if (chunk == "data")
                {
                    size = (int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                    byte[] data = reader.ReadBytes(size);
                    float[] samples = new float[size / 2];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        samples[i] = BitConverter.ToInt16(data, i * 2) / 32768f;
                    }

                    stream = new SimpleAudioClip(samples, channels, samplingRate);
                    return true;
                }

                reader.BaseStream.Position = next;
            }

            return false;
        }

        /// <summary>Writes the stream from its start as 16-bit PCM; samples beyond [-1, 1] are clipped.</summary>
        public static bool SaveStream(string filepath, IBGCStream stream, bool overwrite)
        {
            if (File.Exists(filepath) && !overwrite) return false;

            float[] samples = stream.Cache().Samples;
            int channels = stream.Channels;
            int rate = (int)stream.SamplingRate;
            using BinaryWriter writer = new BinaryWriter(File.Create(filepath));
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + samples.Length * 2);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)channels);
            writer.Write(rate);
            writer.Write(rate * channels * 2);
            writer.Write((short)(channels * 2));
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples.Length * 2);
            foreach (float sample in samples)
            {
                writer.Write((short)Math.Round(Math.Clamp(sample, -1f, 1f) * 32767f));
            }

            return true;
        }
    }
}
