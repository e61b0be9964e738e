// Stand-in for the reading, space race, cancellation, letter-number, flanker, rule switch and PASAT tasks: stage types and screens.
using BGC.Parameters;
using BGC.Scripting;
using Stimuli;

namespace Stimuli
{
    [PropertyChoiceTitle("Avdat Task", "AvdatTask")]
    public class AvdatStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Reading Speed Task", "ReadingSpeedTask")]
    public class ReadingSpeedStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Space Race Tutorial", "SpaceRaceTutorial")]
    public class SpaceRaceTutorialStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Cancellation Task", "CancellationTask")]
    public class CancellationTaskStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Letter Number Task", "LetterNumberTask")]
    public class LetterNumberStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Flanker Task", "FlankerTask")]
    public class FlankerStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("Rule Switch Task", "RuleSwitchTask")]
    public class RuleSwitchStageInfo : BatteryStageInfo { }

    [PropertyChoiceTitle("PASAT Plus Task", "PasatPlusTask")]
    public class PasatPlusStageInfo : BatteryStageInfo { }
}

public class AvdatTaskEngine : StandInTaskPanel<AvdatStageInfo> { }

public class ReadingSpeedTaskEngine : StandInTaskPanel<ReadingSpeedStageInfo> { }

public class SpaceRaceEngineTutorial : StandInTaskPanel
{
    public void StartSpaceRaceInstructions(SpaceRaceTutorialStageInfo stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

public class D2Engine : StandInTaskPanel<CancellationTaskStageInfo> { }

public class LetterNumberSpanEngine : StandInTaskPanel<LetterNumberStageInfo> { }

public class FlankerEngine : StandInTaskPanel<FlankerStageInfo> { }

public class RuleSwitchEngine : StandInTaskPanel<RuleSwitchStageInfo> { }

public class PasatPlusEngine : StandInTaskPanel<PasatPlusStageInfo> { }

public class SunAndMoonTaskEngine : StandInTaskPanel { }

public class UFOTaskEngine : StandInTaskPanel { }

public class TriangleTraceTaskEngine : StandInTaskPanel { }
