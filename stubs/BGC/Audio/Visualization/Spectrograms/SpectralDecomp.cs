// Replaces BGC.Audio.Visualization.Spectrograms: a short-time spectrum and the jet colour map.
using System;
using System.Numerics;
using UnityEngine;

namespace BGC.Audio.Visualization.Spectrograms
{
    public class SpectralDecomp
    {
        /// <summary>Level in dB per [time point, frequency bin]; a full-scale sine peaks near 0 dB.</summary>
        public readonly double[,] spectralValues;
        private readonly double binWidth;

        /// <summary>timePoints Hann windows of windowSize samples, centred at even steps through the samples.</summary>
        public SpectralDecomp(float[] samples, float samplingRate, int windowSize, int timePoints)
        {
            binWidth = samplingRate / (double)windowSize;
            spectralValues = new double[timePoints, windowSize / 2];
            double windowSum = windowSize / 2.0;
            Complex[] buffer = new Complex[windowSize];
            for (int t = 0; t < timePoints; t++)
            {
                int start = (int)((long)t * samples.Length / timePoints) - windowSize / 2;
                for (int i = 0; i < windowSize; i++)
                {
                    double window = 0.5 * (1.0 - Math.Cos(2.0 * Math.PI * i / windowSize));
                    int index = start + i;
                    buffer[i] = index >= 0 && index < samples.Length ? samples[index] * window : 0.0;
                }

                FftSharp.FFT.Forward(buffer);
                for (int k = 0; k < windowSize / 2; k++)
                {
                    double amplitude = 2.0 * buffer[k].Magnitude / windowSum;
                    spectralValues[t, k] = 20.0 * Math.Log10(amplitude + 1e-15);
                }
            }
        }

        /// <summary>The level at a time point and frequency, interpolated linearly between bins.</summary>
        public double Linterp(int timeIndex, double frequency)
        {
            int bins = spectralValues.GetLength(1);
            double bin = frequency / binWidth;
            int lower = (int)Math.Floor(bin);
            if (lower >= bins - 1) return spectralValues[timeIndex, bins - 1];
            double fraction = bin - lower;
            return spectralValues[timeIndex, lower] * (1 - fraction) + spectralValues[timeIndex, lower + 1] * fraction;
        }
    }

    public static class ColorMaps
    {
        /// <summary>Jet colour (blue, cyan, yellow, red) of value between min and max, clamped.</summary>
        public static Color JetMapLimit(this double value, double min, double max)
        {
            double t = Math.Clamp((value - min) / (max - min), 0.0, 1.0);
            return new Color(Channel(t, 3), Channel(t, 2), Channel(t, 1));
        }

        private static float Channel(double t, double centre) =>
            (float)Math.Clamp(1.5 - Math.Abs(4.0 * t - centre), 0.0, 1.0);
    }
}
