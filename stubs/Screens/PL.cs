// Stand-in for the pupillometry tasks and editors: screens that show their assessment.
using BGC.Scripting;
using Stimuli;
using Stimuli.PL;

namespace PL
{
    public abstract class StandInPLEngine : StandInTaskPanel
    {
        public void BeginTask(PLAssessmentInfo assessment, GlobalRuntimeContext scriptContext) => Show(assessment);
    }

    public class ABTaskEngine : StandInPLEngine { }

    public class YesNoTaskEngine : StandInPLEngine { }

    public class PLAssessmentSettingsUI : StandInEditorPanel
    {
        public void LoadLocalAssessmentInfo(LocalPLAssessmentStageInfo stageInfo) => Show(stageInfo);
    }

    public class LuminanceCalibrationUI : StandInEditorPanel { }
}

namespace PL.Periphery
{
    public class PeripheryTaskEngine : StandInPLEngine { }
}

namespace PL.TL
{
    public class TLTaskEngine : StandInPLEngine { }
}

namespace PL.LandoltC
{
    public class LandoltCTaskEngine : StandInPLEngine { }
}
