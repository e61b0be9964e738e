using System;
using BGC.Parameters;

namespace Stimuli
{
    /// <summary>
    /// A frequency band whose power the ambient-noise monitor measures and judges with its warning
    /// behavior; the measured power is also an output for scripts.
    /// </summary>
    [StringFieldDisplay(nameof(Power), "Band Power Output")]
    public abstract class BaseMonitorBand : CommonPropertyGroup
    {
        public abstract double FrequencyMin { get; }
        public abstract double FrequencyMax { get; }

        [AppendSelection(typeof(ThresholdWarning), typeof(NoWarning))]
        public IMonitorWarningBehavior WarningBehavior { get; set; }

        [DisplayOutputFieldKey(nameof(Power))]
        public string PowerKey { get; set; }

        [OutputField(nameof(Power))]
        public double Power { get; set; }

        /// <summary>
        /// The band's power in dB: the linear sum of the PSD bins (in dB) from FrequencyMin up to
        /// FrequencyMax. Bin k sits at k * samplingRate / (2 * psd.Length) Hz.
        /// </summary>
        public double GetPower(double[] psd, double samplingRate)
        {
            double binWidth = samplingRate / (2.0 * psd.Length);
            double sum = 0.0;
            for (int k = 0; k < psd.Length; ++k)
            {
                double frequency = k * binWidth;
                if (frequency >= FrequencyMin && frequency < FrequencyMax)
                {
                    sum += Math.Pow(10.0, psd[k] / 10.0);
                }
            }
            return 10.0 * Math.Log10(sum);
        }

        public void SetPowerOutput(double power)
        {
            Power = power;
        }
    }

    [PropertyChoiceTitle("Octave Band", "OctaveBand")]
    [DoubleFieldDisplay(nameof(CenterFrequency), "Center Frequency", def: 1000.0, min: 10.0, max: 20000.0, suffix: "Hz")]
    public class OctaveMonitorBand : BaseMonitorBand
    {
        [DisplayInputField(nameof(CenterFrequency))]
        public double CenterFrequency { get; set; }

        public override double FrequencyMin => CenterFrequency / Math.Sqrt(2.0);
        public override double FrequencyMax => CenterFrequency * Math.Sqrt(2.0);
    }

    [PropertyChoiceTitle("Frequency Range", "FrequencyRange")]
    [DoubleFieldDisplay(nameof(LowerFrequency), "Lower Frequency", def: 125.0, min: 0.0, max: 24000.0, suffix: "Hz")]
    [DoubleFieldDisplay(nameof(UpperFrequency), "Upper Frequency", def: 8000.0, min: 0.0, max: 24000.0, suffix: "Hz")]
    public class FrequencyRangeMonitorBand : BaseMonitorBand
    {
        [DisplayInputField(nameof(LowerFrequency))]
        public double LowerFrequency { get; set; }

        [DisplayInputField(nameof(UpperFrequency))]
        public double UpperFrequency { get; set; }

        public override double FrequencyMin => LowerFrequency;
        public override double FrequencyMax => UpperFrequency;
    }

    /// <summary>
    /// Judges a band's power: whether it warns, and a score (higher is noisier; only scores above
    /// zero count toward a room's score).
    /// </summary>
    public interface IMonitorWarningBehavior : IPropertyGroup
    {
        bool IsWarning(double power);
        double GetScore(double power);
    }

    [PropertyChoiceTitle("Threshold Warning", "ThresholdWarning")]
    [DoubleFieldDisplay(nameof(Threshold), "Threshold", def: 40.0, min: -200.0, max: 200.0, suffix: "dB")]
    public class ThresholdWarning : CommonPropertyGroup, IMonitorWarningBehavior
    {
        [DisplayInputField(nameof(Threshold))]
        public double Threshold { get; set; }

        /// <summary>
        /// Warns above the threshold; the score is the excess in dB.
        /// </summary>
        public bool IsWarning(double power) => power > Threshold;
        public double GetScore(double power) => power - Threshold;
    }

    [PropertyChoiceTitle("No Warning", "NoWarning")]
    public class NoWarning : CommonPropertyGroup, IMonitorWarningBehavior
    {
        public bool IsWarning(double power) => false;
        public double GetScore(double power) => 0.0;
    }
}
