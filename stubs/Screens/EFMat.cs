// Stand-in for the EF matrix tasks: their stage types and screens.
using BGC.Parameters;
using Stimuli;

namespace Stimuli
{
    [PropertyChoiceTitle("EFMat Hub Task", "EFMatHubTask")]
    public class EFMatHubTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Flanker Task", "EFMatFlankerTask")]
    public class EFMatFlankerTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Rule Switch Task", "EFMatRuleSwitchTask")]
    public class EFMatRuleSwitchTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Countermanding Task", "EFMatCountermandingTask")]
    public class EFMatCountermandingTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Cancellation Task", "EFMatCancellationTask")]
    public class EFMatCancellationTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Corsi Task", "EFMatCorsiTask")]
    public class EFMatCorsiTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Corsi Distractor Task", "EFMatCorsiDistractorTask")]
    public class EFMatCorsiDistractorTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Number Line Task", "EFMatNumberLineTask")]
    public class EFMatNumberLineTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Pasat Task", "EFMatPasatTask")]
    public class EFMatPasatTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Fluency Task", "EFMatFluencyTask")]
    public class EFMatFluencyTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Magnitude Task", "EFMatMagnitudeTask")]
    public class EFMatMagnitudeTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("EFMat Stroop Task", "EFMatStroopTask")]
    public class EFMatStroopTaskStageInfo : BatteryStageInfo { }
}

public class EFMatHubTaskModePanel : StandInTaskPanel<EFMatHubTaskStageInfo> { }

public class EFMatFlankerTaskModePanel : StandInTaskPanel<EFMatFlankerTaskStageInfo> { }

public class EFMatRuleSwitchTaskModePanel : StandInTaskPanel<EFMatRuleSwitchTaskStageInfo> { }

public class EFMatCountermandingTaskModePanel : StandInTaskPanel<EFMatCountermandingTaskStageInfo> { }

public class EFMatCancellationTaskModePanel : StandInTaskPanel<EFMatCancellationTaskStageInfo> { }

public class EFMatCorsiTaskModePanel : StandInTaskPanel<EFMatCorsiTaskStageInfo> { }

public class EFMatCorsiDistractorTaskModePanel : StandInTaskPanel<EFMatCorsiDistractorTaskStageInfo> { }

public class EFMatNumberLineTaskModePanel : StandInTaskPanel<EFMatNumberLineTaskStageInfo> { }

public class EFMatPasatTaskModePanel : StandInTaskPanel<EFMatPasatTaskStageInfo> { }

public class EFMatFluencyTaskModePanel : StandInTaskPanel<EFMatFluencyTaskStageInfo> { }

public class EFMatMagnitudeTaskModePanel : StandInTaskPanel<EFMatMagnitudeTaskStageInfo> { }

public class EFMatStroopTaskModePanel : StandInTaskPanel<EFMatStroopTaskStageInfo> { }
