// Replaces BGC.Audio.AnalyticStreams: the analytic (complex) signal of a mono stream and its envelope.
using System;
using System.Linq;
using System.Numerics;

namespace BGC.Audio.AnalyticStreams
{
    public class AnalyticStream
    {
        public Complex[] Samples { get; }
        public float SamplingRate { get; }

        public AnalyticStream(Complex[] samples, float samplingRate)
        {
            Samples = samples;
            SamplingRate = samplingRate;
        }
    }

    public static class AnalyticStreamExtensions
    {
        /// <summary>The analytic signal (the signal plus i times its Hilbert transform) of a mono stream.</summary>
        public static AnalyticStream ToAnalyticStream(this IBGCStream stream)
        {
            float[] samples = stream.Cache().Samples;
            int n = 1;
            while (n < samples.Length) n <<= 1;

            Complex[] spectrum = new Complex[n];
            for (int i = 0; i < samples.Length; i++)
            {
                spectrum[i] = samples[i];
            }

            FftSharp.FFT.Forward(spectrum);
            // Positive frequencies doubled, negative ones removed; DC and Nyquist kept.
            for (int i = 1; i < n; i++)
            {
                if (i < n / 2) spectrum[i] *= 2;
                else if (i > n / 2) spectrum[i] = Complex.Zero;
            }

            FftSharp.FFT.Inverse(spectrum);
            return new AnalyticStream(spectrum.Take(samples.Length).ToArray(), stream.SamplingRate);
        }

        /// <summary>The magnitude of the analytic signal, as a mono stream.</summary>
        public static IBGCStream ToEnvelopeStream(this AnalyticStream stream) =>
            new SimpleAudioClip(stream.Samples.Select(x => (float)x.Magnitude).ToArray(), 1, stream.SamplingRate);
    }
}
