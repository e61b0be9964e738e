// Stand-in for the battery, assessment, controlled-stage, manage and report editors: each shows what it was handed and pops on Back.
using Stimuli;

public class AssessmentSettingsUI : StandInEditorPanel
{
    public void LoadAssessmentInfo(AssessmentInfo assessment) => Show(assessment);

    public void LoadLocalAssessmentInfo(LocalAssessmentStageInfo stageInfo) => Show(stageInfo);
}

public class BatteryCustomizationUI : StandInEditorPanel
{
    public void FillSelectedBattery(string batteryName) => Show($"Battery: {batteryName}");
}

public class ControlledSettingsUI : StandInEditorPanel
{
    public void LoadControlledStageInfo(ControlledStageInfo stageInfo) => Show(stageInfo);
}

public class ManagePanelUI : StandInEditorPanel { }

public class ViewReportsPanelUI : StandInEditorPanel { }
