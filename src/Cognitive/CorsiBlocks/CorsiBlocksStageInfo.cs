/*
 * Holds the Corsi blocks settings as edited in the parameter display. The task engine reads them
 * after script inputs are applied.
 */
using BGC.Parameters;
using BGC.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Battery stage that runs the Corsi blocks task.
    /// </summary>
    [PropertyChoiceTitle("Corsi Blocks", "CorsiBlocks")]
    [StringFieldDisplay(nameof(InstructionsText), "Instructions", def: "Watch the blocks light up, then tap them in the same order and press Done.")]
    [BoolDisplay(nameof(UseAnimals), "Cue With Animals", def: false)]
    [IntFieldDisplay(nameof(StartingSpan), "Starting Span", def: 2, min: 1, max: 9)]
    [IntFieldDisplay(nameof(MaximumSpan), "Maximum Span", def: 9, min: 1, max: 9)]
    [IntFieldDisplay(nameof(AllowedFailures), "Failures In A Row To End", def: 2, min: 1, max: 10)]
    [DoubleFieldDisplay(nameof(CueDisplayTime), "Cue Display Time", def: 1.0, min: 0.1, max: 10.0, suffix: "s")]
    [DoubleFieldDisplay(nameof(InterCueInterval), "Inter-Cue Interval", def: 0.5, min: 0.0, max: 10.0, suffix: "s")]
    [BoolDisplay(nameof(Distractor), "Distractor Between Trials", def: false)]
    [BoolDisplay(nameof(DragEnabled), "Distractor By Drag", def: true)]
    public class CorsiBlocksStageInfo : BatteryStageInfo
    {
        [DisplayInputField(nameof(InstructionsText))]
        public string InstructionsText { get; set; }

        [DisplayInputField(nameof(UseAnimals))]
        public bool UseAnimals { get; set; }

        /// <summary>
        /// Sequence length of the first trial. The engine adds one after each correct trial.
        /// </summary>
        [DisplayInputField(nameof(StartingSpan))]
        public int StartingSpan { get; set; }

        /// <summary>
        /// The engine stops once the span passes the smaller of this value and the number of blocks
        /// on screen.
        /// </summary>
        [DisplayInputField(nameof(MaximumSpan))]
        public int MaximumSpan { get; set; }

        /// <summary>
        /// Only consecutive failures count, because a correct trial resets the engine's counter.
        /// </summary>
        [DisplayInputField(nameof(AllowedFailures))]
        public int AllowedFailures { get; set; }

        /// <summary>
        /// Seconds each cue is shown. For each cue the engine waits this value plus the inter-cue
        /// interval.
        /// </summary>
        [DisplayInputField(nameof(CueDisplayTime))]
        public double CueDisplayTime { get; set; }

        /// <summary>
        /// Also used as the pause before the first cue of a trial.
        /// </summary>
        [DisplayInputField(nameof(InterCueInterval))]
        public double InterCueInterval { get; set; }

        [DisplayInputField(nameof(Distractor))]
        public bool Distractor { get; set; }

        /// <summary>
        /// Read only when Distractor is on. False switches the distractor to tapping the food.
        /// </summary>
        [DisplayInputField(nameof(DragEnabled))]
        public bool DragEnabled { get; set; }

        /// <summary>
        /// The engine calls this in PrepareAssessment, so script-supplied inputs are applied before
        /// any trial.
        /// </summary>
        public void InitializeParameters(GlobalRuntimeContext scriptContext) => this.ApplyScriptInputs(scriptContext);
    }
}
