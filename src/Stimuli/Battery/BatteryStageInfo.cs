using BGC.Parameters;
using BGC.Parameters.Algorithms;
using BGC.Scripting;
using LightJson;

namespace Stimuli
{
    /// <summary>
    /// One stage of a battery.
    /// </summary>
    public abstract class BatteryStageInfo : CommonPropertyGroup
    {
        public virtual string DisplayStageTypeText => PropertySerializer.GetTitle(GetType());

        public virtual string DisplayName => DisplayStageTypeText;

        public virtual string DisplayText => DisplayName;

        public virtual bool GetShouldRun(GlobalRuntimeContext scriptContext) => true;
    }

    /// <summary>
    /// A stage whose parameters an algorithm controls; ConstructFromJson builds one from its JSON.
    /// </summary>
    public abstract class ControlledStageInfo : BatteryStageInfo
    {
        [DisplayInputField(nameof(StageLabel))]
        public string StageLabel { get; set; }

        public abstract IAlgorithm GetAlgorithm();

        protected abstract ControlledStageInfo ConstructFromJson(JsonObject serialized);
    }
}
