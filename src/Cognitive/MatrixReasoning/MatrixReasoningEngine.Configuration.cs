/*
 * Declares the editable on-screen text for the matrix reasoning task. The attributes on the engine
 * class register each text entry under a key, with a shown title and default wording. The nested
 * ConfigurationOptions exposes one string property per key, tied back to its declaration through
 * the matching key in its TextInputDisplay attribute. The engine fetches a filled-in
 * ConfigurationOptions through BatteryManager.GetConfiguration in ApplyConfiguration, then reads
 * button captions, practice explanations and the submit confirmation from it. The using aliases
 * inside the namespace only rename attribute types so the declarations read as label and
 * input-field settings.
 */
using UnityEngine;
using UnityEngine.UI;

using BGC.Parameters;
using Stimuli;

namespace Cognitive.MatrixReasoning
{
    using LabelDisplayAttribute = StringFieldDisplayAttribute;
    using MultiLineLabelDisplayAttribute = MultiLineStringFieldDisplayAttribute;

    using RenderOptions = PropertyChoiceTitleAttribute;
    using TextInputDisplayAttribute = DisplayInputFieldAttribute;

    public partial class MatrixReasoningEngine
    {
        /// <summary>
        /// In each LabelDisplay or MultiLineLabelDisplay, the first argument is the key a property
        /// below refers to, the second is the shown title and the third is the default text.
        /// Renaming a key here without renaming the matching TextInputDisplay key breaks that link.
        /// The multi-line form is used where the default contains \n breaks. The &lt;b&gt;&lt;i&gt;
        /// tags in some defaults stay inside the string as rich-text markup.
        /// </summary>
        [RenderOptions("Matrix Reasoning Options", "MatrixReasoningOptions", ChoiceRenderingModifier.Default)]
        [LabelDisplay("BeginButton", "Begin Button", "Begin")]
        [LabelDisplay("NextButton", "Next Button", "Next")]
        [LabelDisplay("PreviousButton", "Previous Button", "Previous")]
        [LabelDisplay("BeginPracticeButton", "Begin Practice Button", "Begin Practice")]
        [LabelDisplay("BeginTestButton", "Begin Test Button", "Begin Test")]
        [LabelDisplay("ContinueButton", "Continue Button", "Continue")]
        [LabelDisplay("SubmitButton", "Submit Button", "Submit")]
        [LabelDisplay("CancelButton", "Cancel Button", "Cancel")]

        [LabelDisplay("InstructionsTitle", "Instructions Title", "Instructions")]
        [LabelDisplay("EstimatedTime", "Estimated Time", "Time: {T} Minutes")]
        [LabelDisplay("InstructionsLine1", "Instructions Line 1", "The following task consists of several sets of problems.")]
        [LabelDisplay("InstructionsLine2", "Instructions Line 2", "You will solve a few practice problems before starting the test.")]
        [LabelDisplay("InstructionsLine3", "Instructions Line 3", "Tap <b><i>Next</i></b> to see 2 examples.")]

        [LabelDisplay("ExampleImageText1", "Example Image Text 1", "Problem")]
        [LabelDisplay("ExampleImageText2", "Example Image Text 2", "Answer Alternatives")]

        [LabelDisplay("ExampleTitle", "Example Title", "Example {N}")]
        [MultiLineLabelDisplay("ExampleText1", "Example Text 1", "Each problem consists of 9 boxes on the left.\nOne box is empty.\nLook across the rows and columns to find a pattern.")]
        [MultiLineLabelDisplay("ExampleText2", "Example Text 2", "There are 8 possible\nanswers on the right.\n\nYou will be asked to\nselect the one that\nlogically completes the\npattern on the left.")]
        [MultiLineLabelDisplay("ExampleText3", "Example Text 3", "The correct answer is\nindicated by a green\nbox.\n\nThis object matches the\nrow and column pattern\nin shape, color, and size.")]

        [LabelDisplay("PracticeText1", "Practice 1", "You will now do the practice portion of the task.")]
        [LabelDisplay("PracticeText2", "Practice 2", "Looks like there were a few errors.  Go ahead and try again.")]
        [LabelDisplay("PracticeText3", "Practice 3", "Select the appropriate answer and tap next to go to the next problem.")]
        [LabelDisplay("PracticeText4", "Practice 4", "During practice, you will receive feedback indicating if your answer is correct.")]
        [LabelDisplay("PracticeText5", "Practice 5", "Press <b><i>Submit</i></b> at the end of the practice set.")]

        [LabelDisplay("AssessmentText1", "Assessment 1", "You will now do the real test.")]
        [LabelDisplay("AssessmentText2", "Assessment 2", "You have {T} minutes to solve {N} problems.")]
        [LabelDisplay("AssessmentText3", "Assessment 3", "Your remaining time will be shown in the top-left corner.")]
        [LabelDisplay("AssessmentText4", "Assessment 4", "Solve the problems in the presented order.")]
        [LabelDisplay("AssessmentText5", "Assessment 5", "You may skip and revisit the problems, if time permits.")]
        [LabelDisplay("AssessmentText6", "Assessment 6", "When you are done, press <b><i>Submit</i></b>.")]

        [LabelDisplay("FinishedTitle", "Finished Title", "Congratulations!")]
        [LabelDisplay("FinishedText", "Finished Finished", "You are finished with the {S}.")]

        [LabelDisplay("StatsHits", "Stats Hits", "Hits")]
        [LabelDisplay("StatsMisses", "Stats Misses", "Misses")]
        [LabelDisplay("StatsNoResponse", "Stats No Response", "No Response")]

        [MultiLineLabelDisplay("ExplanationText1", "Explanation 1", "There are 3 different sizes of a shape in each row and column.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("ExplanationText2", "Explanation 2", "Each row consists of 1 type of shape with 3 different shades.  Each column consists of 3 different shapes with 3 different shades.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("ExplanationText3", "Explanation 3", "This problem is different.  The row on the bottom contains all of the shapes from the rows above.  The last column (on the far right) contains all of the shapes from the columns to the left.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("ExplanationText4", "Explanation 4", "Each row contains 3 different shapes of the same color with 3 different orientations.  Each column contains 3 different shapes of 3 different colors that all have the same orientation.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("ExplanationText5", "Explanation 5", "Each row contains a shape of a specific color.  There are 3 different orientations of that shape in each row and column.  The size decreases from left to right and from top to bottom.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("ExplanationText6", "Explanation 6", "There are 3 different shapes with 3 different shades in each row and column.  The shapes are rotated clockwise from left to right.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("UCMRTsExplanationText6", "UCMRTs Explanation 6", "This one is also different. The row at the bottom only contains the shapes that are shown both in the top and the middle row. The last column (on the far right) only contains the shapes that are shown both in the left column and in the middle column.\nThe correct answer is marked with a green square.")]
        [MultiLineLabelDisplay("SubmitConfirmation", "Submit Confirmation", "Are you sure you want to submit all of your answers?\n\nThis can not be undone.")]

        public class ConfigurationOptions
            : CommonPropertyGroup, IBatteryStageConfiguration
        {
            // Fixed identifier for this stage's configuration. It has no setter, so unlike the
            // text properties it cannot be changed through the property group.
            public string BatteryStageName { get { return "Matrix Reasoning"; } }

            // Button captions. The engine reads PreviousButton once per focus in
            // ApplyConfiguration, and reads NextButton and SubmitButton every time DisplayIndex
            // shows a problem. Next also uses NextButton while a practice explanation is shown.
            // SubmitButton and CancelButton are passed again to the final submit dialog.
            [TextInputDisplay("BeginButton")]
            public string BeginButton { get; set; }

            [TextInputDisplay("NextButton")]
            public string NextButton { get; set; }

            [TextInputDisplay("PreviousButton")]
            public string PreviousButton { get; set; }

            [TextInputDisplay("BeginPracticeButton")]
            public string BeginPracticeButton { get; set; }

            [TextInputDisplay("BeginTestButton")]
            public string BeginTestButton { get; set; }

            [TextInputDisplay("ContinueButton")]
            public string ContinueButton { get; set; }

            [TextInputDisplay("SubmitButton")]
            public string SubmitButton { get; set; }

            [TextInputDisplay("CancelButton")]
            public string CancelButton { get; set; }

            [TextInputDisplay("InstructionsTitle")]
            public string InstructionsTitle { get; set; }

            // Like ExampleTitle, AssessmentText2 and FinishedText, this default contains a brace
            // token ({T}, {N} or {S}). The engine code in this document never replaces these
            // tokens, so edited wording should keep them intact.
            [TextInputDisplay("EstimatedTime")]
            public string EstimatedTime { get; set; }

            [TextInputDisplay("InstructionsLine1")]
            public string InstructionsLine1 { get; set; }

            [TextInputDisplay("InstructionsLine2")]
            public string InstructionsLine2 { get; set; }

            [TextInputDisplay("InstructionsLine3")]
            public string InstructionsLine3 { get; set; }

            [TextInputDisplay("ExampleTitle")]
            public string ExampleTitle { get; set; }

            // The example wording describes 9 boxes and 8 answers. That matches the 3 by 3 matrix
            // panel and the 4 by 2 response panel laid out in MatrixReasoningEngine.Start, so
            // changing those grid sizes would leave this text describing the wrong layout.
            [TextInputDisplay("ExampleText1")]
            public string ExampleText1 { get; set; }

            [TextInputDisplay("ExampleText2")]
            public string ExampleText2 { get; set; }

            [TextInputDisplay("ExampleImageText1")]
            public string ExampleImageText1 { get; set; }

            [TextInputDisplay("ExampleImageText2")]
            public string ExampleImageText2 { get; set; }

            [TextInputDisplay("ExampleText3")]
            public string ExampleText3 { get; set; }

            [TextInputDisplay("PracticeText1")]
            public string PracticeText1 { get; set; }

            [TextInputDisplay("PracticeText2")]
            public string PracticeText2 { get; set; }

            [TextInputDisplay("PracticeText3")]
            public string PracticeText3 { get; set; }

            [TextInputDisplay("PracticeText4")]
            public string PracticeText4 { get; set; }

            [TextInputDisplay("PracticeText5")]
            public string PracticeText5 { get; set; }

            [TextInputDisplay("AssessmentText1")]
            public string AssessmentText1 { get; set; }

            // The wording pairs {T} with minutes and {N} with a problem count. The engine exposes
            // matching values through GetTaskDuration, which is the duration in seconds divided by
            // 60, and through GetNumberOfTrials.
            [TextInputDisplay("AssessmentText2")]
            public string AssessmentText2 { get; set; }

            [TextInputDisplay("AssessmentText3")]
            public string AssessmentText3 { get; set; }

            [TextInputDisplay("AssessmentText4")]
            public string AssessmentText4 { get; set; }

            [TextInputDisplay("AssessmentText5")]
            public string AssessmentText5 { get; set; }

            [TextInputDisplay("AssessmentText6")]
            public string AssessmentText6 { get; set; }

            [TextInputDisplay("FinishedTitle")]
            public string FinishedTitle { get; set; }

            [TextInputDisplay("FinishedText")]
            public string FinishedText { get; set; }

            // These are labels for the three counts that Submit computes. A hit is a response
            // equal to the answer index, a miss is any other response, and no response is a slot
            // still holding -1.
            [TextInputDisplay("StatsHits")]
            public string StatsHits { get; set; }

            [TextInputDisplay("StatsMisses")]
            public string StatsMisses { get; set; }

            [TextInputDisplay("StatsNoResponse")]
            public string StatsNoResponse { get; set; }

            // GetExplanationText returns ExplanationText1 through ExplanationText5 for dataset
            // indices 0 through 4, and ExplanationText6 for index 5. Each text's number is
            // therefore one higher than the practice dataset index it explains.
            [TextInputDisplay("ExplanationText1")]
            public string ExplanationText1 { get; set; }

            [TextInputDisplay("ExplanationText2")]
            public string ExplanationText2 { get; set; }

            [TextInputDisplay("ExplanationText3")]
            public string ExplanationText3 { get; set; }

            [TextInputDisplay("ExplanationText4")]
            public string ExplanationText4 { get; set; }

            [TextInputDisplay("ExplanationText5")]
            public string ExplanationText5 { get; set; }

            [TextInputDisplay("ExplanationText6")]
            public string ExplanationText6 { get; set; }

            // This text replaces ExplanationText6 for dataset index 5 whenever IsUCMRTsDataset is
            // true. That covers a form number of UCMRTs_A or any ProblemSet member declared after
            // it.
            [TextInputDisplay("UCMRTsExplanationText6")]
            public string UCMRTsExplanationText6 { get; set; }

            // This is the body of the dialog that Next opens on the last assessment problem. It is
            // passed to the dialog together with the SubmitButton and CancelButton captions, and
            // only the Ok response leads to Submit.
            [TextInputDisplay("SubmitConfirmation")]
            public string SubmitConfirmation { get; set; }
        }
    }
}
