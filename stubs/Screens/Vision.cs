// Stand-in for the vision tasks (Gabor contour, ER40): stage types, screens, and the Gabor visual stimulus.
using BGC.Parameters;
using BGC.Scripting;
using Stimuli;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("Gabor Contour Task", "GaborContourTask")]
    public class GaborContourTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Gabor Contour Tutorial", "GaborContourTutorial")]
    public class GaborContourTutorialStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("ER40 Task", "ER40Task")]
    public class ER40StageInfo : BatteryStageInfo { }
}

namespace Vision
{
    public class GaborContourTaskEngine : StandInTaskPanel
    {
        public void BeginTask(GaborContourTaskStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }

    public class GaborContourTutorialEngine : StandInTaskPanel
    {
        public void BeginTask(GaborContourTutorialStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }

    public class ER40Engine : StandInTaskPanel
    {
        public void BeginTask(ER40StageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
    }
}

namespace GaborFunctions
{
    /// <summary>A stimulus shown on screen that the click events route.</summary>
    public class VisualStimulus : MonoBehaviour { }
}
