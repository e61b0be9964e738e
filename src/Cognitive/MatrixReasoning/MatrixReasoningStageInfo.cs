/*
 * Declares the editable settings of a matrix reasoning stage. The class attributes give each
 * property its label, default and allowed range in the parameter editor. The DisplayInputField
 * attribute on each property ties it to that entry by the same nameof key. InitializeParameters
 * applies the script context's inputs through ApplyScriptInputs.
 */
using BGC.Parameters;
using BGC.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Battery stage that runs the matrix reasoning task.
    /// </summary>
    [PropertyChoiceTitle("Matrix Reasoning", "MatrixReasoning")]
    [BoolDisplay(nameof(ShowTutorial), "Show Tutorial", def: true)]
    [BoolDisplay(nameof(ShowPractice), "Show Practice", def: true)]
    [IntFieldDisplay(nameof(TutorialAllowedErrors), "Practice Allowed Errors", def: 3, min: 0, max: 6)]
    [StringFieldDisplay(nameof(PracticeTrials), "Practice Trials (empty for all, e.g. 1-3,5)")]
    [IntFieldDisplay(nameof(FormNumber), "Form Number (0 A ... 17 Ravens DY)", def: 0, min: 0, max: 17)]
    [StringFieldDisplay(nameof(Trials), "Trials (empty for all, e.g. 1-3,5)")]
    [IntFieldDisplay(nameof(AssessmentTime), "Assessment Time", def: 600, min: 1, max: 36000, suffix: "s")]
    [BoolDisplay(nameof(ShowEndingScore), "Show Ending Score", def: true)]
    [BoolDisplay(nameof(ShowEndScreen), "Show End Screen", def: true)]
    public class MatrixReasoningStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// Each key here must match the nameof key in the matching class attribute above. Using
        /// nameof on both sides keeps them in step when a property is renamed.
        /// </summary>
        [DisplayInputField(nameof(ShowTutorial))]
        public bool ShowTutorial { get; set; }

        [DisplayInputField(nameof(ShowPractice))]
        public bool ShowPractice { get; set; }

        [DisplayInputField(nameof(TutorialAllowedErrors))]
        public int TutorialAllowedErrors { get; set; }

        [DisplayInputField(nameof(PracticeTrials))]
        public string PracticeTrials { get; set; }

        [DisplayInputField(nameof(FormNumber))]
        public int FormNumber { get; set; }

        [DisplayInputField(nameof(Trials))]
        public string Trials { get; set; }

        /// <summary>
        /// The value is in seconds, per the field's suffix. The editor accepts 1 to 36000, which is
        /// up to ten hours, and defaults to 600, which is ten minutes.
        /// </summary>
        [DisplayInputField(nameof(AssessmentTime))]
        public int AssessmentTime { get; set; }

        [DisplayInputField(nameof(ShowEndingScore))]
        public bool ShowEndingScore { get; set; }

        [DisplayInputField(nameof(ShowEndScreen))]
        public bool ShowEndScreen { get; set; }

        /// <summary>
        /// This delegates entirely to the ApplyScriptInputs extension on this object, so any values
        /// set from the script come from there rather than from this class.
        /// </summary>
        public void InitializeParameters(GlobalRuntimeContext scriptContext) => this.ApplyScriptInputs(scriptContext);
    }
}
