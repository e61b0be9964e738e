/*
 * Gathers an assessment's task configuration, stimuli and testing flags, and acts on them by
 * walking every nested property group. InitializeAssessment links each control source to the
 * controlled parameter templates. Logging and display read those templates keyed by group path.
 * PopulateOutputs lets the sources finalize into the script context before gathering the output
 * fields. Cleanup calls CleanupLinks on the same sources that InitializeAssessment registered.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BGC.Parameters;
using BGC.Scripting;
using LightJson;
using Stimuli.DichoticSentences;

namespace Stimuli
{
    /// <summary>
    /// An assessment: its task configuration (with the algorithm), its stimuli and testing features.
    /// The algorithm is the control source of the controlled parameters nested anywhere in it.
    /// </summary>
    [StringFieldDisplay(nameof(Name), "Name")]
    public class AssessmentInfo : CommonPropertyGroup
    {
        [DisplayInputField(nameof(Name))]
        public string Name { get; set; }

        [AppendSelection(typeof(DSITask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public TestingFeatures TestingFeatures { get; set; }

        /// <summary>
        /// Throws when TaskConfiguration is null.
        /// </summary>
        public TaskType TaskType => TaskConfiguration.GetTaskType();

        /// <summary>
        /// Copies through the serialized form, rebuilding the groups from JSON.
        /// </summary>
        public AssessmentInfo Clone() => PropertySerializer.Construct<AssessmentInfo>(Serialize());

        public bool HasLevelRegulation()
        {
            // The Count check matters because All is true on an empty list. With no stimuli, the
            // result rests on the collection transforms alone.
            return StimulusCollection.TransformCollection.HasLevelRegulation() ||
                (StimulusCollection.Stimuli.Count > 0 && StimulusCollection.Stimuli.All(x => x.HasLevelRegulation()));
        }

        /// <summary>
        /// With no stimuli, All returns true.
        /// </summary>
        public bool GetHasRequiredModules() => StimulusCollection.Stimuli.All(x => x.GetHasRequiredModules());

        public void InitializeParameters(GlobalRuntimeContext scriptContext) => this.ApplyScriptInputs(scriptContext);

        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext) => this.PopulateScriptOutputs(scriptContext);

        /// <summary>
        /// No parameter of these assessments compiles scripts ahead of the run; a scripted algorithm
        /// sets up its own context when it is initialized.
        /// </summary>
        public void InitializeScripts(GlobalRuntimeContext scriptContext)
        {
        }

        /// <summary>
        /// Links the controlled parameters to the control sources; each takes the source's current
        /// step.
        /// </summary>
        public void InitializeAssessment()
        {
            // Materialized once, so the nested walk is not repeated for each source.
            List<ControlledParameterTemplate> templates = this.GetNestedGroups<ControlledParameterTemplate>().ToList();
            foreach (IControlSource source in this.GetNestedGroups<IControlSource>())
            {
                // Every source receives the full template list; which templates it takes is left
                // to RegisterControlledParameters.
                source.RegisterControlledParameters(templates);
            }
        }

        public string GetControlledParameterDisplay()
        {
            // One line per template in the form "path: json", separated by newlines.
            return string.Join("\n", this.GetNestedGroups<ControlledParameterTemplate>()
                .Select(x => $"{x.GetGroupPath()}: {x.Serialize()}"));
        }

        public JsonObject GetLoggedParameters()
        {
            JsonObject parameters = new JsonObject();
            foreach (ControlledParameterTemplate template in this.GetNestedGroups<ControlledParameterTemplate>())
            {
                // Keyed by group path, so a later template with the same path overwrites an
                // earlier one.
                parameters[template.GetGroupPath()] = template.Serialize();
            }

            return parameters;
        }

        /// <summary>
        /// The sources finalize their parameters into the script context; returns every output field
        /// of the assessment by key.
        /// </summary>
        public JsonObject PopulateOutputs(GlobalRuntimeContext scriptContext)
        {
            // The sources go first, so whatever they write is in the context before the
            // assessment's own outputs and the gathering below.
            foreach (IControlSource source in this.GetNestedGroups<IControlSource>())
            {
                source.PopulateScriptContext(scriptContext);
            }

            this.PopulateScriptOutputs(scriptContext);

            JsonObject outputs = new JsonObject();
            foreach (IPropertyGroup group in this.GetNestedGroups<IPropertyGroup>())
            {
                // Every public property of every nested group is checked, and only those with an
                // OutputField attribute are kept.
                foreach (PropertyInfo property in group.GetType().GetProperties())
                {
                    string key = property.GetCustomAttribute<OutputFieldAttribute>()?.Key;
                    if (key != null)
                    {
                        object value = property.GetValue(group);
                        outputs[key] = value is bool flag ? flag : value is string || value == null ? (string)value : System.Convert.ToDouble(value);
                    }
                }
            }

            return outputs;
        }

        public void Cleanup()
        {
            foreach (IControlSource source in this.GetNestedGroups<IControlSource>())
            {
                source.CleanupLinks();
            }
        }
    }

    /// <summary>
    /// Options for testing an assessment.
    /// </summary>
    [BoolDisplay(nameof(DisplayParameters), "Display Parameters", false)]
    [BoolDisplay(nameof(DisplayFeedback), "Display Feedback", false)]
    [BoolDisplay(nameof(HideIncomingTransition), "Hide Incoming Transition", false)]
    public class TestingFeatures : CommonPropertyGroup
    {
        [DisplayInputField(nameof(DisplayParameters))]
        public bool DisplayParameters { get; set; }

        [DisplayInputField(nameof(DisplayFeedback))]
        public bool DisplayFeedback { get; set; }

        [DisplayInputField(nameof(HideIncomingTransition))]
        public bool HideIncomingTransition { get; set; }

        public bool GetDisplayParameters() => DisplayParameters;

        public bool GetDisplayFeedback() => DisplayFeedback;

        public bool GetHideIncomingTransition() => HideIncomingTransition;
    }
}
