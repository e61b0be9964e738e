// Stand-in for the ACT tasks (drawing, trail making, word list, question): stage types and screens.
using BGC.Parameters;
using BGC.Scripting;
using Stimuli;

namespace ACT.Base { }

namespace ACT.Base.GFStateless { }

namespace ACT.Utility { }

namespace ACT.Drawing
{
    [PropertyChoiceTitle("Drawing Task", "DrawingTask")]
    public class DrawingBaseStageInfo : BatteryStageInfo { }

    public class DrawingTaskEngine : StandInTaskPanel
    {
        public void BeginTask(DrawingBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext, DownloadCache downloadCache) => Show(stageInfo);
    }
}

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("Trail Making Task", "TrailMakingTask")]
    public class TrailMakingBaseStageInfo : BatteryStageInfo { }

    public class TrailMakingTaskEngine : StandInTaskPanel<TrailMakingBaseStageInfo> { }
}

namespace ACT.WordList
{
    [PropertyChoiceTitle("Word List Task", "WordListTask")]
    public class WordListBaseStageInfo : BatteryStageInfo { }

    public class WordListTaskEngine : StandInTaskPanel
    {
        public void BeginTask(WordListBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext, DownloadCache downloadCache) => Show(stageInfo);
    }
}

namespace ACT.Question
{
    [PropertyChoiceTitle("Question Task", "QuestionTask")]
    public class QuestionBaseStageInfo : BatteryStageInfo { }

    public class QuestionTaskEngine : StandInTaskPanel
    {
        public void BeginTask(QuestionBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext, MenuManager menuManager) => Show(stageInfo);
    }
}
