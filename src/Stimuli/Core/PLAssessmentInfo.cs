/*
 * Task kinds a PL assessment can use, and the group holding its name, task kind and testing
 * features as editable fields.
 */
using BGC.Parameters;

namespace Stimuli.PL
{
    public enum PLTaskType
    {
        ABTask = 0,
        YesNoTask,
        PeripheryTask,
        TLTask,
        LandoltCTask,
        /// <summary>
        /// Follows the last real kind, so its value 5 equals their count.
        /// </summary>
        MAX
    }

    /// <summary>
    /// A pupillometry assessment: which task runs it, and its testing features.
    /// </summary>
    [StringFieldDisplay(nameof(Name), "Name")]
    [EnumDropdownDisplay(nameof(TaskType), "Task Type", PLTaskType.ABTask, "")]
    public class PLAssessmentInfo : CommonPropertyGroup
    {
        [DisplayInputField(nameof(Name))]
        public string Name { get; set; }

        [DisplayInputField(nameof(TaskType))]
        public PLTaskType TaskType { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public TestingFeatures PLTestingFeatures { get; set; }
    }
}
