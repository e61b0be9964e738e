/*
 * Stage kinds a battery can hold, each a property group whose attributes give its title in the
 * choice list and its editable fields with defaults and ranges. Some stages name a saved battery
 * or assessment and load it by that name when asked. Others embed an assessment, a script, text or
 * a configuration. The DisplayText overrides give the label shown for each stage, and several of
 * these labels are null while the embedded object is unset.
 */
using BGC.Parameters;
using BGC.Scripting;
using Cognitive.MatrixReasoning;
using Stimuli.PL;

namespace Stimuli
{
    /// <summary>
    /// A stage that runs a saved battery, named by BatteryName.
    /// </summary>
    [StringFieldDisplay(nameof(BatteryName), "Battery")]
    public abstract class BatteryLinkStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// This is the name looked up under "Batteries" by GetBattery.
        /// </summary>
        [DisplayInputField(nameof(BatteryName))]
        public string BatteryName { get; set; }

        /// <summary>
        /// The stage is labelled with the linked battery's name.
        /// </summary>
        public override string DisplayText => BatteryName;

        /// <summary>Null when no such battery is saved.</summary>
        public Battery GetBattery() => ParameterFiles.Load<Battery>("Batteries", BatteryName);
    }

    /// <summary>
    /// Adds nothing to the link, so the stage kind alone sets it apart.
    /// </summary>
    [PropertyChoiceTitle("Sub Battery", "SubBattery")]
    public class SubBatteryStageInfo : BatteryLinkStageInfo { }

    /// <summary>
    /// Runs its battery when Condition holds, again and again while it holds when LoopBattery is set.
    /// </summary>
    [PropertyChoiceTitle("Conditional Sub Battery", "ConditionalSubBattery")]
    [StringFieldDisplay(nameof(Condition), "Condition", def: "true")]
    [BoolDisplay(nameof(LoopBattery), "Loop Battery", false)]
    public class ConditionalSubBatteryStageInfo : BatteryLinkStageInfo
    {
        /// <summary>
        /// Script source whose default is "true". It is parsed anew on every ShouldRunBattery call.
        /// </summary>
        [DisplayInputField(nameof(Condition))]
        public string Condition { get; set; }

        [DisplayInputField(nameof(LoopBattery))]
        public bool LoopBattery { get; set; }

        /// <summary>
        /// Each call gives a fresh context built on the shared global one.
        /// </summary>
        public ScriptRuntimeContext PrepareScriptContext(GlobalRuntimeContext scriptContext) => new ScriptRuntimeContext(scriptContext);

        /// <summary>
        /// Nothing here catches errors, so a parse failure or an evaluation failure reaches the
        /// caller.
        /// </summary>
        public bool ShouldRunBattery(ScriptRuntimeContext scriptContext) => BGC.Scripting.Script.Parse(Condition).Evaluate<bool>(scriptContext);
    }

    /// <summary>
    /// A battery whose stages the user picks on a hub screen.
    /// </summary>
    [PropertyChoiceTitle("Hub Battery", "HubBattery")]
    [StringFieldDisplay(nameof(HubScene), "Hub Scene", def: "HubScene")]
    public class HubBatteryStageInfo : BatteryLinkStageInfo
    {
        /// <summary>
        /// Scene name that HubBatteryStageRunner passes to InitiateHub. It defaults to "HubScene".
        /// </summary>
        [DisplayInputField(nameof(HubScene))]
        public string HubScene { get; set; }
    }

    [PropertyChoiceTitle("Assessment", "LocalAssessment")]
    public class LocalAssessmentStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// The assessment is embedded in the stage, and its name labels the stage.
        /// </summary>
        public AssessmentInfo AssessmentInfo { get; set; }

        public override string DisplayText => AssessmentInfo?.Name;
    }

    /// <summary>
    /// An assessment saved on its own, referred to by name.
    /// </summary>
    [PropertyChoiceTitle("Shared Assessment", "SharedAssessment")]
    [StringFieldDisplay(nameof(AssessmentName), "Assessment")]
    public class SharedAssessmentStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// This is the name looked up under "Assessments" by GetAssessment.
        /// </summary>
        [DisplayInputField(nameof(AssessmentName))]
        public string AssessmentName { get; set; }

        public override string DisplayText => AssessmentName;

        /// <summary>Null when no such assessment is saved.</summary>
        public AssessmentInfo GetAssessment() => ParameterFiles.Load<AssessmentInfo>("Assessments", AssessmentName);
    }

    [PropertyChoiceTitle("PL Assessment", "LocalPLAssessment")]
    public class LocalPLAssessmentStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// The PL assessment is embedded in the stage, and its name labels the stage.
        /// </summary>
        public PLAssessmentInfo PLAssessmentInfo { get; set; }

        public override string DisplayText => PLAssessmentInfo?.Name;
    }

    /// <summary>
    /// A configuration gets its parameters from script inputs before use and publishes its outputs
    /// to the global script context. Both steps have default bodies that an implementer may
    /// replace.
    /// </summary>
    public interface IBatteryStageConfiguration : IPropertyGroup
    {
        string BatteryStageName { get; }

        /// <summary>
        /// Default interface body: applies the script inputs to this group through the
        /// BGC.Parameters extension.
        /// </summary>
        void InitializeParameters(GlobalRuntimeContext scriptContext) => this.ApplyScriptInputs(scriptContext);

        void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext) => this.PopulateScriptOutputs(scriptContext);
    }

    /// <summary>
    /// Sets a configuration the following stages of its battery (and the batteries below) read.
    /// </summary>
    [PropertyChoiceTitle("Configuration", "Configuration")]
    public class ConfigurationStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// The choice is limited to the progress options and the matrix reasoning options.
        /// </summary>
        [AppendSelection(typeof(ProgressConfigurationOptions), typeof(MatrixReasoningEngine.ConfigurationOptions))]
        public IBatteryStageConfiguration BatteryStageConfiguration { get; set; }

        /// <summary>
        /// The stage is labelled with the configuration's own name, for example "Progress".
        /// </summary>
        public override string DisplayText => BatteryStageConfiguration?.BatteryStageName;
    }

    /// <summary>
    /// Names the global variable that holds the progress; it starts at 0 when it does not exist.
    /// </summary>
    [PropertyChoiceTitle("Progress", "ProgressConfiguration")]
    [StringFieldDisplay(nameof(CurProgressKey), "Progress Variable", def: "progress")]
    public class ProgressConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        /// <summary>
        /// Name of the global variable. It defaults to "progress".
        /// </summary>
        [DisplayInputField(nameof(CurProgressKey))]
        public string CurProgressKey { get; set; }

        public string BatteryStageName => "Progress";

        /// <summary>
        /// This public method implements the interface member, so a call through
        /// IBatteryStageConfiguration runs it instead of the default PopulateScriptOutputs.
        /// </summary>
        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext)
        {
            // A blank key does nothing. An existing variable keeps its value: with key "progress"
            // absent, a double set to 0.0 is declared; if it already holds 3, it stays 3.
            if (!string.IsNullOrWhiteSpace(CurProgressKey) && !scriptContext.VariableExists(CurProgressKey))
            {
                scriptContext.DeclareVariable(CurProgressKey, typeof(double), 0.0);
            }
        }
    }

    [PropertyChoiceTitle("Increment Progress", "IncrementProgress")]
    [DoubleFieldDisplay(nameof(IncrementBy), "Increment By", def: 1.0, min: -1000.0, max: 1000.0)]
    public class IncrementProgressStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// Clamped by its display attribute to the range -1000 to 1000, with a default of 1. A
        /// negative value lowers the progress.
        /// </summary>
        [DisplayInputField(nameof(IncrementBy))]
        public double IncrementBy { get; set; }
    }

    [PropertyChoiceTitle("Script", "Script")]
    [MultiLineStringFieldDisplay(nameof(Script), "Script")]
    public class ScriptStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// Script source that is parsed again on each Execute.
        /// </summary>
        [DisplayInputField(nameof(Script))]
        public string Script { get; set; }

        /// <summary>
        /// Runs directly in the global context, unlike the conditional stage's per-call context.
        /// Parse or run failures propagate to the caller.
        /// </summary>
        public void Execute(GlobalRuntimeContext scriptContext) => BGC.Scripting.Script.Parse(Script).Execute(scriptContext);
    }

    [PropertyChoiceTitle("Break", "Break")]
    [MultiLineStringFieldDisplay(nameof(BreakText), "Text", def: "Take a break.")]
    [IntFieldDisplay(nameof(Duration), "Duration", def: 30, min: 0, max: 36000, suffix: "s")]
    [BoolDisplay(nameof(AutomaticallyEnd), "Automatically End", false)]
    [BoolDisplay(nameof(AllowSkip), "Allow Skip", false)]
    public class BreakStageInfo : BatteryStageInfo
    {
        [DisplayInputField(nameof(BreakText))]
        public string BreakText { get; set; }

        /// <summary>
        /// Length of the break in seconds, from 0 to 36000, with a default of 30.
        /// </summary>
        [DisplayInputField(nameof(Duration))]
        public int Duration { get; set; }

        [DisplayInputField(nameof(AutomaticallyEnd))]
        public bool AutomaticallyEnd { get; set; }

        [DisplayInputField(nameof(AllowSkip))]
        public bool AllowSkip { get; set; }
    }

    [PropertyChoiceTitle("Instructions", "Instructions")]
    [StringFieldDisplay(nameof(Title), "Title", def: "Instructions")]
    [MultiLineStringFieldDisplay(nameof(Text), "Text")]
    public class InstructionsStageInfo : BatteryStageInfo
    {
        [DisplayInputField(nameof(Title))]
        public string Title { get; set; }

        [DisplayInputField(nameof(Text))]
        public string Text { get; set; }

        /// <summary>
        /// The stage is labelled with its title.
        /// </summary>
        public override string DisplayText => Title;
    }

    /// <summary>
    /// The input, report, test audio and survey stages carry no fields, so the stage kind alone
    /// defines them.
    /// </summary>
    [PropertyChoiceTitle("Input", "Input")]
    public class InputStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Report", "Report")]
    public class ReportStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Test Audio", "TestAudio")]
    public class TestAudioStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Survey", "Survey")]
    public class SurveyStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Visualization", "Visualization")]
    public class VisualizationStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// The assessment is embedded in the stage, and its name labels the stage.
        /// </summary>
        public AssessmentInfo AssessmentInfo { get; set; }

        public override string DisplayText => AssessmentInfo?.Name;
    }
}
