// Engine stand-in: audio out (OnAudioFilterRead called from an audio thread, written to $AUDIO_OUTPUT_WAV),
// AudioClip and Microphone (devices from $MICROPHONE_WAV).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The stream argument is ignored; every clip holds all its samples in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };

        /// <summary>Copies data.Length values from the frame offsetSamples on, wrapping around the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0)
            {
                return false;
            }
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % this.data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    /// <summary>One device when $MICROPHONE_WAV names WAV files; each Start records the next file.</summary>
    public static class Microphone
    {
        const string Device = "Microphone";
        internal static int next;

        static string[] Files => (Environment.GetEnvironmentVariable("MICROPHONE_WAV") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public static string[] devices => Files.Length > 0 ? new[] { Device } : new string[0];

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            string[] files = Files;
            minFreq = maxFreq = files.Length == 0 ? 0 : Wav.Read(files[next % files.Length], out _, out _);
        }

        /// <summary>
        /// The deviceName and loop arguments are ignored. Unity fills the clip in real time, but
        /// here the whole recording is in the clip as soon as this returns. The next file in
        /// $MICROPHONE_WAV is resampled linearly to frequency, and any of lengthSec beyond the
        /// file's end stays silent.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string[] files = Files;
            if (files.Length == 0)
            {
                return null;
            }
            int rate = Wav.Read(files[next++ % files.Length], out int channels, out float[] samples);
            frequency = frequency <= 0 ? rate : frequency;
            int frames = lengthSec * frequency;
            AudioClip clip = AudioClip.Create(Device, frames, channels, frequency, false);
            var buffer = new float[frames * channels];
            int fileFrames = samples.Length / channels;
            for (int f = 0; f < frames; f++)
            {
                double pos = f * (double)rate / frequency;
                int i = (int)pos;
                if (i + 1 >= fileFrames)
                {
                    break;
                }
                double w = pos - i;
                for (int c = 0; c < channels; c++)
                {
                    buffer[f * channels + c] = (float)(samples[i * channels + c] * (1 - w) + samples[(i + 1) * channels + c] * w);
                }
            }
            clip.SetData(buffer, 0);
            return clip;
        }

        /// <summary>The recording is in the clip from the start, so ending it changes nothing.</summary>
        public static void End(string deviceName) { }
    }

    static class Wav
    {
        /// <summary>Reads a PCM (8/16/24/32 bit) or float WAV file: sample rate, channels, interleaved samples.</summary>
        internal static int Read(string path, out int channels, out float[] samples)
        {
            using var r = new BinaryReader(File.OpenRead(path));
            r.ReadBytes(12);
            int rate = 44100, bits = 16, format = 1;
            channels = 1;
            samples = new float[0];
            while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
            {
                string id = new string(r.ReadChars(4));
                int size = r.ReadInt32();
                long end = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    format = r.ReadInt16();
                    channels = r.ReadInt16();
                    rate = r.ReadInt32();
                    r.ReadBytes(6);
                    bits = r.ReadInt16();
                    if (format == -2 && size >= 26)
                    {
                        r.ReadBytes(8);
                        format = r.ReadInt16();
                    }
                }
                else if (id == "data")
                {
                    byte[] bytes = r.ReadBytes(Math.Min(size, (int)(r.BaseStream.Length - r.BaseStream.Position)));
                    int width = bits / 8;
                    samples = new float[bytes.Length / width];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int o = i * width;
                        samples[i] = format == 3 ? BitConverter.ToSingle(bytes, o)
                            : bits == 8 ? (bytes[o] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(bytes, o) / 32768f
                            : bits == 24 ? ((bytes[o] << 8 | bytes[o + 1] << 16 | bytes[o + 2] << 24) >> 8) / 8388608f
                            : BitConverter.ToInt32(bytes, o) / 2147483648f;
                    }
                    break;
                }
                r.BaseStream.Position = end;
            }
            return rate;
        }
    }

    /// <summary>The audio thread: mixes every live OnAudioFilterRead in real-time blocks into the output WAV.</summary>
    static class Audio
    {
        /// <summary>
        /// Rate, block size and channel count are fixed here, where Unity takes them from its audio
        /// settings and output device.
        /// </summary>
        internal const int SampleRate = 44100, Block = 1024, Channels = 2;
        static volatile (MonoBehaviour, MethodInfo)[] filters = new (MonoBehaviour, MethodInfo)[0];
        static Thread thread;
        static FileStream wav;
        static string wavPath;

        /// <summary>Main thread, each frame: the enabled behaviours on active objects that filter audio.</summary>
        internal static void Refresh(List<MonoBehaviour> live)
        {
            filters = live.Select(b => (b, Engine.Find(b.GetType(), "OnAudioFilterRead"))).Where(f => f.Item2 != null).ToArray();
            if (filters.Length > 0 && thread == null)
            {
                thread = new Thread(Loop) { IsBackground = true, Name = "Audio", Priority = ThreadPriority.AboveNormal };
                thread.Start();
            }
        }

        static void Loop()
        {
            var clock = Stopwatch.StartNew();
            long blocks = 0;
            var mix = new float[Block * Channels];
            var buffer = new float[Block * Channels];
            while (true)
            {
                var current = filters;
                long due = (long)(clock.Elapsed.TotalSeconds * SampleRate / Block);
                if (current.Length == 0)
                {
                    blocks = due;
                }
                for (; blocks < due; blocks++)
                {
                    Array.Clear(mix);
                    foreach (var (b, m) in current)
                    {
                        // Unity hands each filter the audio already reaching it in its chain. Here
                        // every filter starts from silence and the results are summed, so a filter
                        // can only add to what the others make.
                        Array.Clear(buffer);
                        try
                        {
                            m.Invoke(b, new object[] { buffer, Channels });
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                        for (int i = 0; i < mix.Length; i++)
                        {
                            mix[i] += buffer[i];
                        }
                    }
                    // Nothing is played on a device; the mix goes only to the WAV file, and is
                    // dropped while no path is set.
                    Write(mix);
                }
                Thread.Sleep(2);
            }
        }

        static void Write(float[] mix)
        {
            string path = Environment.GetEnvironmentVariable("AUDIO_OUTPUT_WAV");
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (wav == null || path != wavPath)
            {
                wav?.Dispose();
                wavPath = path;
                wav = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                var h = new BinaryWriter(wav);
                h.Write("RIFF".ToCharArray()); h.Write(36); h.Write("WAVEfmt ".ToCharArray()); h.Write(16);
                h.Write((short)1); h.Write((short)Channels); h.Write(SampleRate); h.Write(SampleRate * Channels * 2);
                h.Write((short)(Channels * 2)); h.Write((short)16); h.Write("data".ToCharArray()); h.Write(0);
            }
            var bytes = new byte[mix.Length * 2];
            for (int i = 0; i < mix.Length; i++)
            {
                BitConverter.TryWriteBytes(bytes.AsSpan(i * 2), (short)Math.Round(Math.Clamp(mix[i], -1f, 1f) * 32767f));
            }
            wav.Seek(0, SeekOrigin.End);
            wav.Write(bytes);
            long dataSize = wav.Length - 44;
            wav.Seek(4, SeekOrigin.Begin);
            wav.Write(BitConverter.GetBytes((int)(dataSize + 36)));
            wav.Seek(40, SeekOrigin.Begin);
            wav.Write(BitConverter.GetBytes((int)dataSize));
            wav.Flush();
        }
    }
}
