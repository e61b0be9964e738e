using System;
using System.Threading.Tasks;
using BGC.Parameters;
using GeneralPartLog = BGC.Logging.GeneralPartLog;

namespace Stimuli.Pod
{
    /// <summary>
    /// How a pod stage presents its tone.
    /// </summary>
    public interface IPodOscillatorPresentationType : IPropertyGroup
    {
        Task PlayStimulusAsync(PodAwareClipPlayer clipPlayer, GeneralPartLog logFile);
        double PresentationLevel { get; }
        double DurationMS { get; }
    }

    public interface IStimulusTimingAdjustment : IPropertyGroup
    {
        /// <summary>
        /// Silence in ms before and after a stimulus lasting stimulusDuration ms.
        /// </summary>
        (double leadingPadding, double trailingPadding) GetPadding(double stimulusDuration);
    }

    /// <summary>
    /// Base of the fixed choices: one value.
    /// </summary>
    public abstract class FixedPodParameter : CommonPropertyGroup
    {
        [DisplayInputField("Value")]
        public double Value { get; set; }
    }

    /// <summary>
    /// Base of the roving choices: a value drawn uniformly between Min and Max at every read.
    /// </summary>
    public abstract class RovingPodParameter : CommonPropertyGroup
    {
        [DisplayInputField("Min")]
        public double Min { get; set; }

        [DisplayInputField("Max")]
        public double Max { get; set; }

        protected double Draw() => Min + Random.Shared.NextDouble() * (Max - Min);
    }

    /// <summary>
    /// Base of the controlled choices: the initial value moved by StepSize per step of the control
    /// source.
    /// </summary>
    public abstract class ControlledPodParameter : ControlledParameterTemplate
    {
        [DisplayInputField("Initial")]
        public double InitialValue { get; set; }

        [DisplayInputField("StepSize")]
        public double StepSize { get; set; }

        protected double Value => InitialValue + currentStep * StepSize;
    }

    /// <summary>
    /// Padding duration in ms.
    /// </summary>
    public interface IPaddingDuration : IPropertyGroup
    {
        double GetDuration();
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Duration", def: 0, min: 0, max: 100000, suffix: "ms")]
    public class FixedPaddingDuration : FixedPodParameter, IPaddingDuration
    {
        public double GetDuration() => Value;
    }

    [PropertyChoiceTitle("Disabled")]
    public class DisabledPaddingDuration : CommonPropertyGroup, IPaddingDuration
    {
        public double GetDuration() => 0;
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("Min", "Minimum", def: 0, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("Max", "Maximum", def: 500, min: 0, max: 100000, suffix: "ms")]
    public class RovingPaddingDuration : RovingPodParameter, IPaddingDuration
    {
        public double GetDuration() => Draw();
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("Initial", "Initial Duration", def: 0, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("StepSize", "Step Size", def: 50, min: -10000, max: 10000, suffix: "ms")]
    public class ControlledPaddingDuration : ControlledPodParameter, IPaddingDuration
    {
        public double GetDuration() => Value;
    }

    /// <summary>
    /// The desired length of a stimulus with its padding, in ms.
    /// </summary>
    public interface ISimulusDuration : IPropertyGroup
    {
        /// <summary>
        /// useMOCR asks for the duration including the reflex settling time; these simple
        /// durations have none.
        /// </summary>
        double GetStimulusDuration(bool useMOCR);
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Duration", def: 1500, min: 0, max: 100000, suffix: "ms")]
    public class FixedSimpleStimulusDuration : FixedPodParameter, ISimulusDuration
    {
        public double GetStimulusDuration(bool useMOCR) => Value;
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("Min", "Minimum", def: 1000, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("Max", "Maximum", def: 2000, min: 0, max: 100000, suffix: "ms")]
    public class RovingStimulusDuration : RovingPodParameter, ISimulusDuration
    {
        public double GetStimulusDuration(bool useMOCR) => Draw();
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("Initial", "Initial Duration", def: 1500, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("StepSize", "Step Size", def: 100, min: -10000, max: 10000, suffix: "ms")]
    public class ControlledSimpleStimulusDuration : ControlledPodParameter, ISimulusDuration
    {
        public double GetStimulusDuration(bool useMOCR) => Value;
    }
}
