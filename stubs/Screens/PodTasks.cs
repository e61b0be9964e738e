// Stand-in for the pod task screens and the pod yes/no and custom selection stage types.
using BGC.Parameters;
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
    public class PodYesNoTaskEngine : StandInTaskPanel<PodYesNoStageInfo> { }

    public class PodDialTaskEngine : StandInTaskPanel<PodDialTaskStageInfo> { }

    public class PodOpenIntervalTaskEngine : StandInTaskPanel<PodOpenIntervalStageInfo> { }

    public class PodCustomSelectionTaskEngine : StandInTaskPanel<PodCustomSelectionStageInfo> { }
}
