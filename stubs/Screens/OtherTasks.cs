// Stand-in for the n-back, knowledge builder, simple stimulus response and dogs-and-monkeys tasks: stage types and screens.
using BGC.Parameters;
using BGC.Scripting;
using Stimuli;

namespace Stimuli
{
    [PropertyChoiceTitle("N-Back Task", "NBackTask")]
    public class NBackStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Knowledge Builders Task", "KnowledgeBuildersTask")]
    public class KBStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Dogs And Monkeys", "DogsAndMonkeys")]
    public class DogsAndMonkeysStageInfo : BatteryStageInfo { }
}

namespace Lameback
{
    public class LameBackBase : StandInTaskPanel
    {
        public void BeginNBackTask(NBackStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }
}

namespace KnowledgeBuilder
{
    public class KBModePanel : StandInTaskPanel
    {
        public void BeginTask(KBStageInfo stageInfo, DownloadCache downloadCache) => Show(stageInfo);
    }
}

namespace Cognitive.DogsAndMonkeys
{
    public class DogsAndMonkeysEngine : StandInTaskPanel
    {
        public void PrepareAssessment(DogsAndMonkeysStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }
}

namespace SimpleStimulusResponse.PART
{
    [PropertyChoiceTitle("Simple Stimulus Response Task", "SimpleStimulusResponseTask")]
    public class SimpleStimulusResponseTaskStageInfo : BatteryStageInfo { }

    public class SimpleStimulusResponseTaskModePanel : StandInTaskPanel
    {
        public void BeginTask(SimpleStimulusResponseTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext, DownloadCache downloadCache) => Show(stageInfo);
    }
}
