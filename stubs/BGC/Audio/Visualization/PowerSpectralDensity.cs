// Replaces BGC.Audio.Visualization.PowerSpectralDensity: Welch power spectra and a clipping check.
using System;
using System.Linq;
using System.Numerics;
using BGC.Audio.Filters;

namespace BGC.Audio.Visualization
{
    public static class PowerSpectralDensity
    {
        /// <summary>
        /// Welch's method: Hann windows of 2^windowExp samples overlapping by overlapPercent, averaged.
        /// Returns 2^(windowExp-1) bins in dB; bin k is k * samplingRate / 2^windowExp Hz wide from 0.
        /// The bins' linear powers add up to the signal's mean square (a full-scale sine gives -3 dB),
        /// so a band's power is 10 log10 of the sum of 10^(dB/10) over its bins. A silent bin is -infinity.
        /// </summary>
        public static double[] Decompose(float[] samples, int windowExp, int overlapPercent)
        {
            int size = 1 << windowExp;
            int step = Math.Max(1, size * (100 - overlapPercent) / 100);
            double[] window = new double[size];
            for (int i = 0; i < size; i++)
            {
                window[i] = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / size));
            }

            double windowPower = window.Sum(w => w * w);
            double[] power = new double[size / 2];
            Complex[] buffer = new Complex[size];
            int segments = 0;
            // A recording shorter than one window is zero-padded into a single segment.
            for (int start = 0; start + size <= samples.Length || segments == 0; start += step)
            {
                for (int i = 0; i < size; i++)
                {
                    buffer[i] = start + i < samples.Length ? samples[start + i] * window[i] : 0.0;
                }

                FftSharp.FFT.Forward(buffer);
                for (int k = 0; k < power.Length; k++)
                {
                    double magnitude = buffer[k].Magnitude;
                    power[k] += (k == 0 ? 1 : 2) * magnitude * magnitude;
                }

                segments++;
            }

            return power.Select(p => 10.0 * Math.Log10(p / (segments * size * windowPower))).ToArray();
        }

        /// <summary>
        /// The PSD of one channel (from its start, 50% overlap) shifted so its total power is 0 dB, and
        /// that total power in dB. Bins are floored at -300 dB so silence stays finite.
        /// </summary>
        public static (double[], double) DecomposeAndShift(IBGCStream stream, int windowExp, int channelIndex)
        {
            double[] psd = Decompose(stream.IsolateChannel(channelIndex).Cache().Samples, windowExp, 50)
                .Select(p => Math.Max(p, -300.0)).ToArray();
            double totalPower = 10.0 * Math.Log10(psd.Sum(p => Math.Pow(10.0, p / 10.0)));
            for (int k = 0; k < psd.Length; k++)
            {
                psd[k] -= totalPower;
            }

            return (psd, totalPower);
        }

        /// <summary>True when more than the proportion (0 to 1) of samples reach the threshold magnitude.</summary>
        public static bool IsClipped(float[] samples, float threshold, float proportion) =>
            samples.Count(x => Math.Abs(x) >= threshold) > proportion * samples.Length;
    }
}
