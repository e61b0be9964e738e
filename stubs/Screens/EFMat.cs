// Stand-in for the EF matrix tasks: their stage types and screens.
using BGC.Parameters;
using BGC.Scripting;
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

public class EFMatHubTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatHubTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatFlankerTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatFlankerTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatRuleSwitchTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatRuleSwitchTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatCountermandingTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatCountermandingTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatCancellationTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatCancellationTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatCorsiTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatCorsiTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatCorsiDistractorTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatCorsiDistractorTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatNumberLineTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatNumberLineTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatPasatTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatPasatTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatFluencyTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatFluencyTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatMagnitudeTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatMagnitudeTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class EFMatStroopTaskModePanel : StandInTaskPanel
{
    public void BeginTask(EFMatStroopTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}
