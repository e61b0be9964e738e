// Stand-in for the pod task screens and the pod yes/no and custom selection stage types.
using BGC.Parameters;
using BGC.Scripting;
using Stimuli.Pod;

namespace Stimuli.Pod
{
    [PropertyChoiceTitle("Pod Yes No Task", "PodYesNoTask")]
    public class PodYesNoStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Pod Custom Selection Task", "PodCustomSelectionTask")]
    public class PodCustomSelectionStageInfo : BatteryStageInfo { }
}

namespace Pod
{
    public class PodYesNoTaskEngine : StandInTaskPanel
    {
        public void BeginTask(PodYesNoStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }

    public class PodDialTaskEngine : StandInTaskPanel
    {
        public void BeginTask(PodDialTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }

    public class PodOpenIntervalTaskEngine : StandInTaskPanel
    {
        public void BeginTask(PodOpenIntervalStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }

    public class PodCustomSelectionTaskEngine : StandInTaskPanel
    {
        public void BeginTask(PodCustomSelectionStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }
}
