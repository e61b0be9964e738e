// Stand-in for the pupillometry tasks and editors: screens that show their assessment.
using Stimuli;
using Stimuli.PL;

namespace PL
{
    public class ABTaskEngine : StandInTaskPanel<PLAssessmentInfo> { }

    public class YesNoTaskEngine : StandInTaskPanel<PLAssessmentInfo> { }

    public class PLAssessmentSettingsUI : StandInEditorPanel
    {
        public void LoadLocalAssessmentInfo(LocalPLAssessmentStageInfo stageInfo) => Show(stageInfo);
    }

    public class LuminanceCalibrationUI : StandInEditorPanel { }
}

namespace PL.Periphery
{
    public class PeripheryTaskEngine : StandInTaskPanel<PLAssessmentInfo> { }
}

namespace PL.TL
{
    public class TLTaskEngine : StandInTaskPanel<PLAssessmentInfo> { }
}

namespace PL.LandoltC
{
    public class LandoltCTaskEngine : StandInTaskPanel<PLAssessmentInfo> { }
}
