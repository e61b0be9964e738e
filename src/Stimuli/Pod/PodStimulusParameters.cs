/*
 * Defines the frequency, cycle-count and hearing-level choices a pod stimulus can take, each
 * offered in Fixed, Roving or Controlled form, mostly on the pod parameter bases. Fixed variants
 * return their stored Value. Roving ones draw afresh on every call. Controlled ones return the
 * initial value shifted by StepSize per step of their control source. Cycle counts are rounded
 * from the double-valued bases to whole numbers.
 */
using System;
using BGC.Parameters;
using Stimuli.Pod;

namespace Stimuli.Synthesized
{
    public interface IFrequency : IPropertyGroup
    {
        /// <summary>Frequency in Hz.</summary>
        double GetFrequency();
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Frequency", def: 1000, min: 20, max: 20000, suffix: "Hz")]
    public class FixedFrequency : FixedPodParameter, IFrequency
    {
        public double GetFrequency() => Value;
    }

    /// <summary>
    /// One of three frequencies, drawn at random at every read.
    /// </summary>
    [PropertyChoiceTitle("Roving 1-2-3")]
    [DoubleFieldDisplay(nameof(Frequency1), "Frequency 1", def: 1000, min: 20, max: 20000, suffix: "Hz")]
    [DoubleFieldDisplay(nameof(Frequency2), "Frequency 2", def: 2000, min: 20, max: 20000, suffix: "Hz")]
    [DoubleFieldDisplay(nameof(Frequency3), "Frequency 3", def: 4000, min: 20, max: 20000, suffix: "Hz")]
    public class Roving123Frequency : CommonPropertyGroup, IFrequency
    {
        [DisplayInputField(nameof(Frequency1))]
        public double Frequency1 { get; set; }

        [DisplayInputField(nameof(Frequency2))]
        public double Frequency2 { get; set; }

        [DisplayInputField(nameof(Frequency3))]
        public double Frequency3 { get; set; }

        /// <summary>
        /// Next(3) yields 0, 1 or 2, so each frequency has an equal chance per call, and
        /// consecutive calls may repeat.
        /// </summary>
        public double GetFrequency() => new[] { Frequency1, Frequency2, Frequency3 }[Random.Shared.Next(3)];
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("Initial", "Initial Frequency", def: 1000, min: 20, max: 20000, suffix: "Hz")]
    [DoubleFieldDisplay("StepSize", "Step Size", def: 100, min: -10000, max: 10000, suffix: "Hz")]
    public class ControlledFrequency : ControlledPodParameter, IFrequency
    {
        public double GetFrequency() => Value;
    }

    public interface ICycleCount : IPropertyGroup
    {
        int GetCycleCount();
    }

    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Cycle Count", def: 3, min: 1, max: 100)]
    public class FixedCycleCount : FixedPodParameter, ICycleCount
    {
        /// <summary>
        /// Math.Round uses round-half-to-even by default, so a stored 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int GetCycleCount() => (int)Math.Round(Value);
    }

    /// <summary>
    /// A whole count from Min to Max, drawn at every read.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [IntFieldDisplay("Min", "Minimum", def: 2, min: 1, max: 100)]
    [IntFieldDisplay("Max", "Maximum", def: 4, min: 1, max: 100)]
    public class RovingCycleCount : RovingPodParameter, ICycleCount
    {
        /// <summary>
        /// The upper bound of Random.Next is exclusive, hence the +1: Min 2 and Max 4 give 2, 3 or
        /// 4.
        /// </summary>
        public int GetCycleCount() => Random.Shared.Next((int)Math.Round(Min), (int)Math.Round(Max) + 1);
    }

    [PropertyChoiceTitle("Controlled")]
    [IntFieldDisplay("Initial", "Initial Count", def: 3, min: 1, max: 100)]
    [IntFieldDisplay("StepSize", "Step Size", def: 1, min: -100, max: 100)]
    public class ControlledCycleCount : ControlledPodParameter, ICycleCount
    {
        /// <summary>
        /// Example: initial 3 and step size 1 give 3 + 2*1 = 5 cycles at control step 2; a negative
        /// step size counts down.
        /// </summary>
        public int GetCycleCount() => (int)Math.Round(Value);
    }
}

namespace Stimuli.Transforms.Audiometry
{
    public interface IAudiometricStimulusLevel : IPropertyGroup
    {
        /// <summary>Level in dB HL.</summary>
        double GetStimulusLevel();
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Level", def: 40, min: -10, max: 120, suffix: "dB HL")]
    public class FixedAudiometricStimulusLevel : FixedPodParameter, IAudiometricStimulusLevel
    {
        public double GetStimulusLevel() => Value;
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("Min", "Minimum", def: 30, min: -10, max: 120, suffix: "dB HL")]
    [DoubleFieldDisplay("Max", "Maximum", def: 50, min: -10, max: 120, suffix: "dB HL")]
    public class RovingAudiometricStimulusLevel : RovingPodParameter, IAudiometricStimulusLevel
    {
        /// <summary>
        /// Draw adds a uniform fraction of the span to Min, so the defaults 30 and 50 give levels
        /// from 30 up to 50.
        /// </summary>
        public double GetStimulusLevel() => Draw();
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("Initial", "Initial Level", def: 40, min: -10, max: 120, suffix: "dB HL")]
    [DoubleFieldDisplay("StepSize", "Step Size", def: -5, min: -40, max: 40, suffix: "dB")]
    public class ControlledAudiometricStimulusLevel : ControlledPodParameter, IAudiometricStimulusLevel
    {
        /// <summary>
        /// With the default step of -5, control step 4 gives 40 - 20 = 20 dB HL, so each step
        /// lowers the level.
        /// </summary>
        public double GetStimulusLevel() => Value;
    }
}
