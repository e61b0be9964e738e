using BGC.Parameters;
using BGC.Parameters.Algorithms;

namespace Stimuli
{
    /// <summary>
    /// The task part of an assessment: which task screen runs it and its algorithm.
    /// </summary>
    public interface ITaskConfiguration : IPropertyGroup
    {
        TaskType GetTaskType();
        IAlgorithm GetAlgorithm();
    }

    public interface IResponseCollectionTask
    {
        void SetOutputStepValue(double stepValue);
        IResponseCollectionAlgorithm GetAlgorithm();
    }
}
