// Stand-in for the hearing task engines other than dichotic sentences: each shows its assessment and continues the battery.
using Stimuli;

public class QAAQTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class SpatialReleaseEngine : StandInTaskPanel<AssessmentInfo> { }

public class PipesTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class SpaceRaceEngine : StandInTaskPanel<AssessmentInfo> { }

public class SwipeTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class DigitSequenceEngine : StandInTaskPanel<AssessmentInfo> { }

public class DialTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class YesNoTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class OpenIntervalTaskEngine : StandInTaskPanel<AssessmentInfo> { }

public class CustomSelectionTaskEngine : StandInTaskPanel<AssessmentInfo> { }
