using System;
using System.Numerics;
using BGC.Audio;
using BGC.Audio.Audiometry;
using Stimuli.Audio;

namespace Stimuli.CustomCalibration
{
    /// <summary>
    /// Calibration signals: 30 s of a tone or band noise at a given RMS, on one or both ears.
    /// </summary>
    internal static class CalibrationSignals
    {
        public const int SamplingRate = 44100;
        private const int Duration = 30 * SamplingRate;
        private const int NoisePeriod = 1 << 16;

        public static double[] Tone(double frequency, double rms)
        {
            double[] samples = new double[Duration];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = rms * Math.Sqrt(2) * Math.Sin(2 * Math.PI * frequency * i / SamplingRate);
            }
            return samples;
        }

        /// <summary>
        /// Noise with a flat spectrum between the band edges: random phases in the band, inverse
        /// FFT, scaled to rms and repeated (the period loops without a seam).
        /// </summary>
        public static double[] Band(double lowerFrequency, double upperFrequency, double rms, Random random)
        {
            Complex[] spectrum = new Complex[NoisePeriod];
            for (int bin = 1; bin < NoisePeriod / 2; bin++)
            {
                double frequency = bin * (double)SamplingRate / NoisePeriod;
                if (frequency >= lowerFrequency && frequency <= upperFrequency)
                {
                    spectrum[bin] = Complex.FromPolarCoordinates(1, 2 * Math.PI * random.NextDouble());
                    spectrum[NoisePeriod - bin] = Complex.Conjugate(spectrum[bin]);
                }
            }
            FftSharp.FFT.Inverse(spectrum);

            double sumSquares = 0;
            foreach (Complex c in spectrum)
            {
                sumSquares += c.Real * c.Real;
            }
            double scale = sumSquares > 0 ? rms / Math.Sqrt(sumSquares / NoisePeriod) : 0;

            double[] samples = new double[Duration];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = scale * spectrum[i % NoisePeriod].Real;
            }
            return samples;
        }

        /// <summary>
        /// Stereo clip with the signal on the chosen ear(s), each side scaled by its gain.
        /// </summary>
        public static IBGCStream ToStereo(double[] signal, AudioChannel channel, double leftGain = 1, double rightGain = 1)
        {
            double left = channel == AudioChannel.Right ? 0 : leftGain;
            double right = channel == AudioChannel.Left ? 0 : rightGain;
            float[] samples = new float[2 * signal.Length];
            for (int i = 0; i < signal.Length; i++)
            {
                samples[2 * i] = (float)(left * signal[i]);
                samples[2 * i + 1] = (float)(right * signal[i]);
            }
            return new SimpleAudioClip(samples, 2, SamplingRate);
        }
    }

    /// <summary>
    /// A pure tone at TargetRMS on the presentation channel.
    /// </summary>
    public class PodCalibrationTone : StimulusBase
    {
        public double Frequency { get; set; }
        public AudioChannel PresentationChannel { get; set; }
        public double TargetRMS { get; set; } = WaveUtility.ZeroDBFSRMS;

        public override SoundBase ConstructSound() => new Sound(this);

        private class Sound : SoundBase
        {
            public Sound(PodCalibrationTone stimulus) : base(stimulus) { }

            protected override IBGCStream BuildBuffer(bool target, int index)
            {
                PodCalibrationTone stim = (PodCalibrationTone)stimBase;
                return CalibrationSignals.ToStereo(CalibrationSignals.Tone(stim.Frequency, stim.TargetRMS), stim.PresentationChannel);
            }
        }
    }

    /// <summary>
    /// Band noise between LowerFrequency and UpperFrequency at TargetRMS; a NaN CenterFrequency
    /// marks broadband noise.
    /// </summary>
    public class PodCalibrationBand : StimulusBase
    {
        public double CenterFrequency { get; set; }
        public double LowerFrequency { get; set; }
        public double UpperFrequency { get; set; }
        public AudioChannel PresentationChannel { get; set; }
        public double TargetRMS { get; set; } = WaveUtility.ZeroDBFSRMS;

        public override SoundBase ConstructSound() => new Sound(this);

        private class Sound : SoundBase
        {
            public Sound(PodCalibrationBand stimulus) : base(stimulus) { }

            protected override IBGCStream BuildBuffer(bool target, int index)
            {
                PodCalibrationBand stim = (PodCalibrationBand)stimBase;
                return CalibrationSignals.ToStereo(
                    CalibrationSignals.Band(stim.LowerFrequency, stim.UpperFrequency, stim.TargetRMS, Randomizer),
                    stim.PresentationChannel);
            }
        }
    }

    /// <summary>
    /// The verification page's stimulus: a tone, narrowband or broadband noise at StimulusLevel
    /// dB SPL. With a pod the signal is full scale and the pod attenuates; without one the
    /// calibrated attenuation is applied to the samples, per ear.
    /// </summary>
    public class VerificationStimulus : StimulusBase
    {
        public bool UsePod { get; set; }
        public double StimulusLevel { get; set; }
        public AudiometricCalibration.CalibrationSet StimulusType { get; set; }
        public Calibration.Tone StimulusFrequency { get; set; }
        public AudioChannel PresentationChannel { get; set; }
        public Calibration.Source CalibrationSource { get; set; }

        public override SoundBase ConstructSound() => new Sound(this);

        private class Sound : SoundBase
        {
            public Sound(VerificationStimulus stimulus) : base(stimulus) { }

            protected override IBGCStream BuildBuffer(bool target, int index)
            {
                VerificationStimulus stim = (VerificationStimulus)stimBase;
                double frequency = Calibration.GetFrequency(stim.StimulusFrequency);
                double[] signal;
                switch (stim.StimulusType)
                {
                    case AudiometricCalibration.CalibrationSet.PT:
                        signal = CalibrationSignals.Tone(frequency, WaveUtility.ZeroDBFSRMS);
                        break;
                    case AudiometricCalibration.CalibrationSet.NB:
                        // The calibration's narrowband: 1/6 octave each side below 8 kHz, 1/12 from there.
                        double octaveBand = frequency < 8000 ? Math.Pow(2, 1.0 / 6.0) : Math.Pow(2, 1.0 / 12.0);
                        signal = CalibrationSignals.Band(frequency / octaveBand, frequency * octaveBand, WaveUtility.ZeroDBFSRMS, Randomizer);
                        break;
                    default:
                        // The calibration's broadband noise, 2 to 14 kHz.
                        signal = CalibrationSignals.Band(2000, 14000, WaveUtility.ZeroDBFSRMS, Randomizer);
                        break;
                }

                if (stim.UsePod)
                {
                    return CalibrationSignals.ToStereo(signal, stim.PresentationChannel);
                }

                return CalibrationSignals.ToStereo(signal, stim.PresentationChannel,
                    GetGain(stim, frequency, AudioChannel.Left), GetGain(stim, frequency, AudioChannel.Right));
            }

            private static double GetGain(VerificationStimulus stim, double frequency, AudioChannel side)
            {
                AudiometricCalibration.Source source = stim.CalibrationSource == Calibration.Source.UsingDefaultProfile
                    ? AudiometricCalibration.Source.BSKA
                    : AudiometricCalibration.Source.ActiveProfile;
                double attenuation = AudiometricCalibration.EstimateAttenuation(source, stim.StimulusType, frequency, stim.StimulusLevel, side);
                return Math.Pow(10, -attenuation / 20);
            }
        }
    }
}
