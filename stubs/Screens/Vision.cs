// Stand-in for the vision tasks (Gabor contour, ER40): stage types, screens, and the Gabor visual stimulus.
using BGC.Parameters;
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
    public class GaborContourTaskEngine : StandInTaskPanel<GaborContourTaskStageInfo> { }

    public class GaborContourTutorialEngine : StandInTaskPanel<GaborContourTutorialStageInfo> { }

    public class ER40Engine : StandInTaskPanel<ER40StageInfo> { }
}

namespace GaborFunctions
{
    /// <summary>A stimulus shown on screen that the click events route.</summary>
    public class VisualStimulus : MonoBehaviour { }
}
