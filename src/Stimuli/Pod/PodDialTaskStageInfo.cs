/*
 * Configures a pod dial task and acts as the single control source that ties the dial's step
 * position to the controlled parameters registered with it. The class-level display attributes
 * declare the editor fields, and the DisplayInputField attributes on the properties bind to them
 * by key. The task reads its settings through the explicit IDialTaskParameters members, which
 * convert units and draw the initial step once per run. Registered templates are stepped to that
 * initial step when they register. SetStepValue moves them together only when every one agrees,
 * and PopulateScriptContext finalizes them from the last output step value. CleanupLinks resets
 * both the links and the drawn initial step.
 */
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Parameters.Algorithms.FixedCollection;
using LightJson;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Stimuli.Pod;
using Stimuli.Dial;

namespace Stimuli.Pod
{
    [PropertyChoiceTitle("Pod Dial Task", "PodDialTask")]
    [PropertyChoiceInfo("Pod version of the Dial Task")]
    [StringFieldDisplay(nameof(StageLabel), "Stage Label", def: "Pod Dial Task")]
    [StringFieldDisplay(nameof(TitleText), "Title")]
    [StringFieldDisplay(nameof(IncreaseText), "Step Up Label")]
    [StringFieldDisplay(nameof(DecreaseText), "Step Down Label")]
    [EnumDropdownDisplay(nameof(DialType), "Dial Type", def: 0, valuesProvider: nameof(GetDialType))]
    [EnumDropdownDisplay(nameof(AdjustmentType), "Adjustment Type", def: 0, valuesProvider: nameof(GetAdjustmentType))]
    [BoolDisplay(nameof(MaskBounds), "Mask Bounds", def: false)]
    [IntFieldDisplay(nameof(StepRange), "Step Range", def: 10, min: 1, max: 10000, suffix: "steps" )]
    [DoubleFieldDisplay(nameof(RotationsPerStep), "Rotations Per Step", def: 0.05, min: 0.000125, max: 1.0, suffix: "")]
    [DoubleFieldDisplay(nameof(InterTrialDuration), "InterTrial Duration", min: 0.0, max: 100000.0, def: 500.0, suffix: "ms")]
    [IntFieldDisplay( "LowEnd", "Lowest Value", 0, 0, 10000 )]
    [IntFieldDisplay( "HighEnd", "Highest Value", 0, 0, 10000 )]
    [IntFieldDisplay( nameof(Constant), "Constant Value", 0, 0, 10000 )]
    public class PodDialTaskStageInfo : PodStageInfo, ITaskConfiguration, IPropertyGroup, IDialTaskParameters, IResponseCollectionTask, IControlSource
    {
        [DisplayInputField(nameof(TitleText))]
        public string TitleText { get; set; }

        [DisplayInputField(nameof(IncreaseText))]
        public string IncreaseText { get; set; }

        [DisplayInputField(nameof(DecreaseText))]
        public string DecreaseText { get; set; }

        [DisplayInputField(nameof(DialType))]
        public DialType DialType { get; set; }

        [DisplayInputField( nameof( AdjustmentType ) )]
        public AdjustmentType AdjustmentType { get; set; }

        [DisplayInputField(nameof(MaskBounds))]
        public bool MaskBounds { get; set; }

        [DisplayInputField(nameof(InterTrialDuration))]
        public double InterTrialDuration { get; set; }

        [AppendSelection(typeof(FixedInterStimulusDuration), typeof(RovingInterStimulusDuration))]
        public IInterStimulusDuration InterStimulusDuration { get; set; }

        [DisplayInputField(nameof(StepRange))]
        public int StepRange { get; set; } 

        [DisplayInputFieldKey(nameof(StepRange))]
        public string StepRangeKey { get; set; }

        [DisplayInputField(nameof(RotationsPerStep))]
        public double RotationsPerStep { get; set; }

        [DisplayInputFieldKey(nameof(RotationsPerStep))]
        public string RotationsPerStepKey { get; set; }

        /// <summary>
        /// Minimum and Maximum are bound through the literal keys "LowEnd" and "HighEnd", which
        /// must match the IntFieldDisplay keys on the class because nameof cannot link them.
        /// </summary>
        [DisplayInputField( "LowEnd" )]
        public int Minimum { get; set; }

        [DisplayInputField( "HighEnd" )]
        public int Maximum { get; set; }

        [DisplayInputField( nameof( Constant ) )]
        public int Constant { get; set; }

        [AppendSelection(typeof(FixedStepValue), typeof(RovingStepValue))]
        public IStepValue InitialStepValue { get; set; }

        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        /// <summary>
        /// Filled by RegisterControlledParameters and emptied by CleanupLinks; being a set, adding
        /// the same template twice keeps one entry.
        /// </summary>
        private readonly HashSet<ControlledParameterTemplate> controlledParameters = new HashSet<ControlledParameterTemplate>();

        public PodDialTaskStageInfo()
        {
        }
        /// <summary>
        /// Builds the instance from serialized settings; Clone and ConstructFromJson both go
        /// through this constructor.
        /// </summary>
        public PodDialTaskStageInfo(JsonObject data)
        {
            Deserialize(data);
        }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.DialTask;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        string IDialTaskParameters.TitleText { get { return TitleText; } }

        string IDialTaskParameters.IncreaseText { get { return IncreaseText; } }

        string IDialTaskParameters.DecreaseText { get { return DecreaseText; } }

        bool IDialTaskParameters.MaskBounds { get { return MaskBounds; } }

        /// <summary>
        /// The editor value is in milliseconds and the task receives seconds, so the default 500 ms
        /// becomes 0.5.
        /// </summary>
        double IDialTaskParameters.InterTrialDuration { get { return 0.001 * InterTrialDuration; } }
        /// <summary>
        /// Asked of InterStimulusDuration on every read and not cached here, unlike
        /// InitialStepValue.
        /// </summary>
        double IDialTaskParameters.InterStimulusDuration { get { return InterStimulusDuration.GetDuration(); } }

        double IDialTaskParameters.RotationsPerStep { get { return RotationsPerStep; } }

        int IDialTaskParameters.StepRange { get { return StepRange; } }

        /// <summary>
        /// Drawn once per run and shared with every controlled parameter, so a roving initial value
        /// starts the dial and the parameters at the same step; CleanupLinks clears it.
        /// </summary>
        private int? initialStepValue;

        /// <summary>
        /// Whichever reads it first draws the value, the dial task or RegisterControlledParameters;
        /// later reads return the stored value until CleanupLinks sets it back to null.
        /// </summary>
        int IDialTaskParameters.InitialStepValue { get { return initialStepValue ??= InitialStepValue.GetStepValue(); } }

       public override string DisplayStageTypeText => "Pod Dial Task";

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        #region Controlled Parameters Support

        /// <summary>
        /// Two passes: the first only asks every template whether it could step, and the second
        /// steps them, so no parameter is moved when another would refuse. With StepRange 10, step
        /// 10 returns NotComplete before any template is asked, while step 3 goes on to the check.
        /// </summary>
        StepStatus IDialTaskParameters.SetStepValue(int stepNumber)
        {
            if (stepNumber >= StepRange)
            {
                // Our abstract definition is that we are "not complete" when the step is out of range.
                return StepStatus.NotComplete;
            }
            // Let's see if ALL of the parameters agree they are "ready" for this step ahead of time...
            // We don't want to have to undo one that did step and now needs an undo!
            bool readyToStep = true;
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                // Because &= does not short-circuit, every template's CouldStepTo is called even
                // after one has returned false.
                readyToStep &= template.CouldStepTo(stepNumber);
            }
            if (!readyToStep)
            {
                return StepStatus.NotComplete;
            }

            // Otherwise they all report that they are "ready" and we'll step them to the given value,
            // AND record our answer.
            StepStatus answer = StepStatus.Complete;
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                answer |= template.StepTo(stepNumber);
            }
            return answer;
        }

        /// <summary>
        /// Holds the last value passed to SetOutputStepValue and is read only in
        /// PopulateScriptContext, so it must be set before that call; until then it is the default
        /// 0.
        /// </summary>
        double outputStepValue;

        void IResponseCollectionTask.SetOutputStepValue(double stepValue)
        {
            outputStepValue = stepValue;
        }


        /// <summary>
        /// Just one source for this guy, anyhow..
        /// </summary>
        int IControlSource.GetSourceCount()
        {
            return 1;
        }

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            // Only index 0 is valid, matching the count of 1 from GetSourceCount; any other index
            // throws with this group's path.
            if (index != 0)
            {
                throw new BGC.Parameters.Exceptions.ParameterizedCompositionException(string.Format("Unexpected Source index: {0}", index), this.GetGroupPath());
            }
            return "Dial Parameter";
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates)
        {
            foreach (var template in controlledTemplates)
            {
                controlledParameters.Add(template);
                // Each template is stepped to the shared initial step as soon as it is added, so
                // the first registration triggers the draw and later ones reuse the same value.
                template.StepTo(((IDialTaskParameters)this).InitialStepValue);
            }
        }
        void IControlSource.CleanupLinks()
        {
            // Dropping the links keeps a later SetStepValue or PopulateScriptContext from touching
            // templates left over from a previous run.
            controlledParameters.Clear();
            initialStepValue = null;
        }
        void IControlSource.PopulateScriptContext(BGC.Scripting.GlobalRuntimeContext scriptContext)
        {
            // We finalize our parameters right after the trial is over...
            // e.g. we know what the last step was, so now we can compute (in a deterministic setting)
            // the value.
            foreach (var template in controlledParameters)
            {
                // Each template is finalized from the output step value before it writes its
                // outputs to the script context.
                template.FinalizeParameters(outputStepValue);
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }
        #endregion

        #region Abstract implemenation

        protected override ControlledStageInfo ConstructFromJson(JsonObject serialized)
        {
            return new PodDialTaskStageInfo(serialized);
        }


        #endregion Abstract implemenation

        public PodDialTaskStageInfo Clone()
        {
            // The copy is rebuilt from the serialized settings only; its controlledParameters set
            // is a new, empty one from the field initializer.
            return new PodDialTaskStageInfo(Serialize());
        }

        IResponseCollectionAlgorithm IResponseCollectionTask.GetAlgorithm()
        {
            return Algorithm;
        }
        /// <summary>
        /// The same Algorithm object is returned here and through both explicit GetAlgorithm
        /// implementations.
        /// </summary>
        public override IAlgorithm GetAlgorithm()
        {
            return Algorithm;
        }
        public static List<ValueNamePair> GetDialType()
        {
            // The integer values are what the DialType dropdown stores; entry 0 is the default
            // named in the class attribute.
            return new List<ValueNamePair> { new ValueNamePair( 0, "Knob" ),
                                             new ValueNamePair( 1, "Lines" ),
                                             new ValueNamePair( 2, "Blank" ) };
        }
        public static List<ValueNamePair> GetAdjustmentType()
        {
            return new List<ValueNamePair> { new ValueNamePair( 0, "Frequency" ),
                                             new ValueNamePair( 1, "Volume" ) };
        }

    }
}
