// Stand-in for the survey, test-audio, input and report screens: each shows its stage and continues the battery.
using BGC.Scripting;
using Stimuli;

public class SurveyPanelUI : StandInTaskPanel
{
    public void StartSurvey(SurveyStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class TestAudioPanelUI : StandInTaskPanel
{
    public void TestAudio(TestAudioStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class InputPanelUI : StandInTaskPanel
{
    public void StartInput(InputStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class ReportPanelUI : StandInTaskPanel
{
    public void ShowReport(ReportStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}
