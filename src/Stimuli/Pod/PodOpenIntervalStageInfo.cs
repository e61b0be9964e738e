/*
 * Configures a pod open interval task, in which the listener responds whenever a tone is heard.
 * The class attributes declare the editor fields, and the properties hold the settings, a chosen
 * binary-outcome algorithm and the result counts. The task reads its settings through the explicit
 * IOpenIntervalTask members, which turn millisecond fields into seconds and forward the false
 * alarm settings. At the end of a run, NotifyStats writes the trial count, false alarm count and
 * average response time into the OutputField properties, which are reported under their keys.
 */
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Parameters.Algorithms.AdaptiveScan;
using BGC.Parameters.Algorithms.ConstantStimulus;
using BGC.Parameters.Algorithms.FixedPresentation;
using BGC.Parameters.Algorithms.ModifiedHughsonWestlake;
using BGC.Parameters.Algorithms.Progressive;
using BGC.Parameters.Algorithms.Scripted;
using BGC.Parameters.Algorithms.SimpleStaircase;
using BGC.Parameters.Algorithms.StagedStaircase;
using LightJson;
using Stimuli.OpenInterval;

namespace Stimuli.Pod
{
    [PropertyChoiceTitle("Pod Open Interval Task", "PodOpenIntervalTask")]
    [PropertyChoiceInfo("Pod version of the Open Interval Task")]
    [StringFieldDisplay(nameof(StageLabel), "Stage Label", def: "Pod Open Interval Task")]
    [StringFieldDisplay(nameof(InstructionsText), "Instructions", def: "Push the button when you hear the tones, even if they are very quiet.")]
    [DoubleFieldDisplay(nameof(ResponseTimeInterval), "Response Time Interval", min: 0.0, max: 100000.0, def: 3000, suffix: "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", min: 0.0, max: 10000.0, def: 750.0, suffix: "ms")]
    [StringFieldDisplay(nameof(TrialCount), "Trial Count Output")]
    [StringFieldDisplay(nameof(FalseAlarmCount), "False Alarm Count Output")]
    [StringFieldDisplay(nameof(AverageResponseTime), "Average Response Time Output")]


    public class PodOpenIntervalStageInfo : PodStageInfo, ITaskConfiguration, IPropertyGroup, IOpenIntervalTask
    {
        #region Task Parameters

        [DisplayInputField(nameof(InstructionsText))]
        public string InstructionsText { get; set; }

        /// <summary>
        /// RovingPreStimulusInterval is the only option offered, and GetPreStimulusInterval asks it
        /// for a duration on each call.
        /// </summary>
        [AppendSelection(typeof(RovingPreStimulusInterval))]
        public IPreStimulusInterval PreStimulusInterval { get; set; }

        [DisplayInputField(nameof(ResponseTimeInterval))]
        public double ResponseTimeInterval { get; set; }

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [AppendSelection(typeof(FalseAlarmWarningOn), typeof(FalseAlarmWarningOff))]
        public IFalseAlarmWarning FalseAlarmWarning { get; set; }

        /// <summary>
        /// Ordering value 20 follows the 10 given to OscillatorPresentation in PodStageInfo.
        /// </summary>
        [OverrideDefaultOrdering(20)]
        [AppendSelection(typeof(ModifiedHughsonWestlakeAlgorithm),
                         typeof(SimpleStaircaseAlgorithm),
                         typeof(StagedStaircaseAlgorithm),
                         typeof(FixedPresentationAlgorithm),
                         typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm),
                         typeof(AdaptiveScanAlgorithm),
                         typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }
        #endregion

        //---------------------------------------------------------------------
        #region Output Data

        [DisplayOutputFieldKey(nameof(TrialCount))]
        public string TrialCountKey { get; set; }

        [OutputField(nameof(TrialCount))]
        public int TrialCount { get; set; }

        [DisplayOutputFieldKey(nameof(FalseAlarmCount))]
        public string FalseAlarmCountKey { get; set; }

        [OutputField(nameof(FalseAlarmCount))]
        public int FalseAlarmCount { get; set; }

        [DisplayOutputFieldKey(nameof(AverageResponseTime))]
        public string AverageResponseTimeKey { get; set; }

        [OutputField(nameof(AverageResponseTime))]
        public double AverageResponseTime { get; set; }

        #endregion
        //---------------------------------------------------------------------
        #region Abstract Implementation

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public override string DisplayStageTypeText => "Pod Open Interval Task";

        #endregion Abstract Implementation

        public PodOpenIntervalStageInfo()
        {
        }


        public PodOpenIntervalStageInfo(JsonObject data)
        {
            Deserialize(data);
        }

        /// <summary>
        /// Copies through a serialize and deserialize round trip, so only state that Serialize
        /// writes is carried into the new instance.
        /// </summary>
        public PodOpenIntervalStageInfo Clone()
        {
            return new PodOpenIntervalStageInfo(Serialize());
        }
        #region Abstract Implementation
        /// <summary>
        /// Supplies the concrete type for rebuilding a stage from JSON, through the constructor
        /// that calls Deserialize.
        /// </summary>
        protected override ControlledStageInfo ConstructFromJson(JsonObject serialized)
        {
            return new PodOpenIntervalStageInfo(serialized);
        }
        #endregion Abstract Implementation

        public override IAlgorithm GetAlgorithm()
        {
            return Algorithm;
        }
        #region ITaskConfiguration Implementation
        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.OpenInterval;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }
        #endregion

        #region IOpenIntervalTask Implementation
        double IOpenIntervalTask.GetPreStimulusInterval()
        {
            return PreStimulusInterval.GetDuration();
        }
        /// <summary>
        /// Both editor fields are in milliseconds and the task receives seconds, so the defaults of
        /// 3000 ms and 750 ms become 3.0 and 0.75.
        /// </summary>
        double IOpenIntervalTask.ResponseTimeInterval => 0.001 * ResponseTimeInterval;
        double IOpenIntervalTask.FeedbackDuration => 0.001 * FeedbackDuration;
        string IOpenIntervalTask.InstructionsText => InstructionsText;

        /// <summary>
        /// Both the error text and its duration are passed straight from FalseAlarmWarning; the
        /// duration is not scaled by 0.001 here, unlike the intervals above.
        /// </summary>
        string IOpenIntervalTask.ErrorText => FalseAlarmWarning.ErrorText;

        double IOpenIntervalTask.ErrorTextDuration => FalseAlarmWarning.ErrorTextDuration;

        int IOpenIntervalTask.GetFalseAlarmsForgiven()
        {
            return FalseAlarmWarning.GetFalseAlarmsForgiven();
        }
        /// <summary>
        /// Overwrites the three output properties with the values given, so each call replaces the
        /// previous results instead of adding to them.
        /// </summary>
        void IOpenIntervalTask.NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount)
        {
            TrialCount = trialCount;
            AverageResponseTime = averageResponseTime;
            FalseAlarmCount = falseAlarmCount;
        }
        IBinaryOutcomeAlgorithm IOpenIntervalTask.GetAlgorithm()
        {
            return Algorithm;
        }
        #endregion
    }
}
