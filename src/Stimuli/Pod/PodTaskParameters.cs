/*
 * Declares what the dial and open interval task screens read from their stages, along with the
 * option groups behind some of those values. The duration choices store milliseconds as entered
 * and convert to seconds on read by multiplying by 0.001. Step values are rounded to whole
 * numbers. The false-alarm warning choices supply the warning text, its display time and the
 * number of false alarms tolerated before it appears.
 */
using System;
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using Stimuli.Pod;

namespace Stimuli.Dial
{
    public enum DialType
    {
        Knob = 0,
        Lines,
        Blank
    }

    public enum AdjustmentType
    {
        Frequency = 0,
        Volume
    }

    /// <summary>
    /// What the dial task screen reads from its stage; durations in seconds.
    /// </summary>
    public interface IDialTaskParameters
    {
        string TitleText { get; }
        string IncreaseText { get; }
        string DecreaseText { get; }
        bool MaskBounds { get; }
        double InterTrialDuration { get; }
        double InterStimulusDuration { get; }
        double RotationsPerStep { get; }
        int StepRange { get; }
        int InitialStepValue { get; }
        /// <summary>
        /// The only member here that writes; it reports a StepStatus for the given step.
        /// </summary>
        StepStatus SetStepValue(int stepNumber);
    }

    /// <summary>
    /// Pause between stimuli: entered in ms, read in seconds.
    /// </summary>
    public interface IInterStimulusDuration : IPropertyGroup
    {
        double GetDuration();
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Inter-Stimulus Duration", def: 500, min: 0, max: 100000, suffix: "ms")]
    public class FixedInterStimulusDuration : FixedPodParameter, IInterStimulusDuration
    {
        /// <summary>
        /// The default 500 ms reads as 0.5 s.
        /// </summary>
        public double GetDuration() => 0.001 * Value;
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("Min", "Minimum", def: 250, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("Max", "Maximum", def: 750, min: 0, max: 100000, suffix: "ms")]
    public class RovingInterStimulusDuration : RovingPodParameter, IInterStimulusDuration
    {
        /// <summary>
        /// Each call draws again; the defaults of 250 to 750 ms give 0.25 to 0.75 s.
        /// </summary>
        public double GetDuration() => 0.001 * Draw();
    }

    public interface IStepValue : IPropertyGroup
    {
        int GetStepValue();
    }

    [PropertyChoiceTitle("Fixed")]
    [IntFieldDisplay("Value", "Initial Step", def: 0, min: 0, max: 10000)]
    public class FixedStepValue : FixedPodParameter, IStepValue
    {
        /// <summary>
        /// Rounds the stored double to the nearest whole step, with halves going to even.
        /// </summary>
        public int GetStepValue() => (int)Math.Round(Value);
    }

    /// <summary>
    /// A whole step from Min to Max, drawn at every read.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [IntFieldDisplay("Min", "Minimum", def: 0, min: 0, max: 10000)]
    [IntFieldDisplay("Max", "Maximum", def: 9, min: 0, max: 10000)]
    public class RovingStepValue : RovingPodParameter, IStepValue
    {
        /// <summary>
        /// The +1 makes Max reachable, because Random.Next excludes its upper bound; the defaults
        /// give steps 0 through 9.
        /// </summary>
        public int GetStepValue() => Random.Shared.Next((int)Math.Round(Min), (int)Math.Round(Max) + 1);
    }
}

namespace Stimuli.OpenInterval
{
    /// <summary>
    /// What the open interval task screen reads from its stage; durations in seconds.
    /// </summary>
    public interface IOpenIntervalTask
    {
        double GetPreStimulusInterval();
        double ResponseTimeInterval { get; }
        double FeedbackDuration { get; }
        string InstructionsText { get; }
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        int GetFalseAlarmsForgiven();
        void NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount);
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// Wait before a stimulus: entered in ms, read in seconds.
    /// </summary>
    public interface IPreStimulusInterval : IPropertyGroup
    {
        double GetDuration();
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("Min", "Minimum", def: 1000, min: 0, max: 100000, suffix: "ms")]
    [DoubleFieldDisplay("Max", "Maximum", def: 3000, min: 0, max: 100000, suffix: "ms")]
    public class RovingPreStimulusInterval : RovingPodParameter, IPreStimulusInterval
    {
        /// <summary>
        /// The defaults of 1000 to 3000 ms give a fresh wait of 1 to 3 s on each call.
        /// </summary>
        public double GetDuration() => 0.001 * Draw();
    }

    /// <summary>
    /// The warning shown once false alarms exceed the forgiven count.
    /// </summary>
    public interface IFalseAlarmWarning : IPropertyGroup
    {
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        int GetFalseAlarmsForgiven();
    }

    [PropertyChoiceTitle("On")]
    [StringFieldDisplay(nameof(ErrorText), "Warning Text", def: "Only press the button when you hear a tone.")]
    [DoubleFieldDisplay(nameof(ErrorTextDuration), "Warning Duration", def: 2, min: 0, max: 60, suffix: "s")]
    [IntFieldDisplay(nameof(FalseAlarmsForgiven), "False Alarms Forgiven", def: 2, min: 0, max: 100)]
    public class FalseAlarmWarningOn : CommonPropertyGroup, IFalseAlarmWarning
    {
        [DisplayInputField(nameof(ErrorText))]
        public string ErrorText { get; set; }

        [DisplayInputField(nameof(ErrorTextDuration))]
        public double ErrorTextDuration { get; set; }

        [DisplayInputField(nameof(FalseAlarmsForgiven))]
        public int FalseAlarmsForgiven { get; set; }

        /// <summary>
        /// Returns the configured count unchanged; with zero, the first false alarm already exceeds
        /// it.
        /// </summary>
        public int GetFalseAlarmsForgiven() => FalseAlarmsForgiven;
    }

    /// <summary>
    /// No warning: every false alarm is forgiven.
    /// </summary>
    [PropertyChoiceTitle("Off")]
    public class FalseAlarmWarningOff : CommonPropertyGroup, IFalseAlarmWarning
    {
        public string ErrorText => "";
        public double ErrorTextDuration => 0;
        /// <summary>
        /// int.MaxValue is the largest int, so no int false-alarm count can exceed it.
        /// </summary>
        public int GetFalseAlarmsForgiven() => int.MaxValue;
    }
}
