/*
 * Holds the editable settings of the dichotic sentences task and passes them to the task in two
 * shapes. Through ITaskConfiguration it gives a generic task type and algorithm. Through
 * ISentenceTaskParameters it gives float seconds, the masking flag and the binary-outcome
 * algorithm. SkipCheck is a separate option group: ShowSkipButton is configured up front, while
 * SkipPressed is recorded during the run.
 */
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Parameters.Algorithms.ConstantStimulus;
using BGC.Parameters.Algorithms.FixedPresentation;

namespace Stimuli.DichoticSentences
{
    public interface ISentenceTaskParameters
    {
        IBinaryOutcomeAlgorithm GetAlgorithm();
        /// <summary>Seconds.</summary>
        float InterTrialInterval { get; }
        /// <summary>Seconds.</summary>
        float FeedbackDuration { get; }
        bool MaskSentences { get; }
    }

    /// <summary>
    /// Task configuration of a dichotic sentences assessment.
    /// </summary>
    [PropertyChoiceTitle("Dichotic Sentences Task", "DSITask")]
    [DoubleFieldDisplay(nameof(InterTrialInterval), "Inter-Trial Interval", def: 1.0, min: 0.0, max: 60.0, suffix: "s")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", def: 1.0, min: 0.0, max: 60.0, suffix: "s")]
    [BoolDisplay(nameof(MaskSentences), "Mask Sentences", false)]
    public class DSITask : CommonPropertyGroup, ITaskConfiguration, ISentenceTaskParameters
    {
        /// <summary>
        /// The nameof keys tie each input field to its display attribute on the class, so renaming
        /// a property keeps them matched.
        /// </summary>
        [DisplayInputField(nameof(InterTrialInterval))]
        public double InterTrialInterval { get; set; }

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [DisplayInputField(nameof(MaskSentences))]
        public bool MaskSentences { get; set; }

        [AppendSelection(typeof(SkipCheck))]
        public SkipCheck SkipCheckType { get; set; }

        /// <summary>
        /// Only the fixed-presentation and constant-stimulus algorithms are offered; both
        /// interfaces' GetAlgorithm methods return this same object.
        /// </summary>
        [AppendSelection(typeof(FixedPresentationAlgorithm), typeof(ConstantStimulusAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType() => TaskType.DSI;

        IAlgorithm ITaskConfiguration.GetAlgorithm() => Algorithm;

        /// <summary>
        /// Explicit implementations keep the double properties public for the editor, while the
        /// sentence task reads float seconds.
        /// </summary>
        float ISentenceTaskParameters.InterTrialInterval => (float)InterTrialInterval;

        float ISentenceTaskParameters.FeedbackDuration => (float)FeedbackDuration;

        IBinaryOutcomeAlgorithm ISentenceTaskParameters.GetAlgorithm() => Algorithm;
    }

    /// <summary>
    /// Whether the task offers a Skip button, and whether it was pressed.
    /// </summary>
    [PropertyChoiceTitle("Skip Check", "SkipCheck")]
    [BoolDisplay(nameof(ShowSkipButton), "Show Skip Button", false)]
    public class SkipCheck : CommonPropertyGroup
    {
        [DisplayInputField(nameof(ShowSkipButton))]
        public bool ShowSkipButton { get; set; }

        /// <summary>
        /// SkipPressed changes only through SetSkipPressed and carries no input-field attribute.
        /// </summary>
        public bool SkipPressed { get; private set; }

        public void SetSkipPressed(bool pressed)
        {
            SkipPressed = pressed;
        }
    }
}
