// Stand-in for the hearing task engines other than dichotic sentences: each shows its assessment and continues the battery.
using BGC.Scripting;
using Stimuli;

public abstract class StandInAssessmentEngine : StandInTaskPanel
{
    public void BeginTask(AssessmentInfo assessment, GlobalRuntimeContext scriptContext) => Show(assessment);
}

public class QAAQTaskEngine : StandInAssessmentEngine { }

public class SpatialReleaseEngine : StandInAssessmentEngine { }

public class PipesTaskEngine : StandInAssessmentEngine { }

public class SpaceRaceEngine : StandInAssessmentEngine { }

public class SwipeTaskEngine : StandInAssessmentEngine { }

public class DigitSequenceEngine : StandInAssessmentEngine { }

public class DialTaskEngine : StandInAssessmentEngine { }

public class YesNoTaskEngine : StandInAssessmentEngine { }

public class OpenIntervalTaskEngine : StandInAssessmentEngine { }

public class CustomSelectionTaskEngine : StandInAssessmentEngine { }
