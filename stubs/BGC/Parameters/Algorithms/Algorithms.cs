// Replaces the maker's BGC.Parameters.Algorithms interfaces and the shared binary-outcome stepping.
using System.Collections.Generic;
using BGC.Scripting;

namespace BGC.Parameters.Algorithms
{
    public interface IAlgorithm : IPropertyGroup
    {
    }

    /// <summary>
    /// Adapts a step from correct/incorrect trial results until done.
    /// </summary>
    public interface IBinaryOutcomeAlgorithm : IAlgorithm
    {
        /// <summary>Resets the run; guessRate (the chance of a correct guess) is not used by these algorithms.</summary>
        void Initialize(double guessRate);
        bool IsDone();
        void SubmitTrialResult(bool correct);
    }

    /// <summary>
    /// Collects the listener's adjusted values (dial tasks).
    /// </summary>
    public interface IResponseCollectionAlgorithm : IAlgorithm
    {
    }

    /// <summary>
    /// A binary-outcome algorithm that is the control source of the controlled parameters registered
    /// with it: every step it takes is applied to all of them. Higher steps are harder.
    /// </summary>
    public abstract class BinaryOutcomeAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm, IControlSource
    {
        private readonly List<ControlledParameterTemplate> controlledParameters = new List<ControlledParameterTemplate>();

        protected int currentStep;
        protected int trials;

        public void Initialize(double guessRate)
        {
            trials = 0;
            currentStep = Reset();
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                template.StepTo(currentStep);
            }
        }

        public abstract bool IsDone();

        public void SubmitTrialResult(bool correct)
        {
            trials++;
            currentStep = NextStep(correct);
            controlledParameters.ForEach(x => x.StepTo(currentStep));
        }

        /// <summary>Clears the run state and returns the first step.</summary>
        protected abstract int Reset();

        /// <summary>Records a result and returns the step for the next trial.</summary>
        protected abstract int NextStep(bool correct);

        int IControlSource.GetSourceCount() => 1;

        string IControlSource.GetSourcePathDisplayName(int index) => "Algorithm Parameter";

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates)
        {
            foreach (ControlledParameterTemplate template in controlledTemplates)
            {
                if (!controlledParameters.Contains(template))
                {
                    controlledParameters.Add(template);
                    template.StepTo(currentStep);
                }
            }
        }

        void IControlSource.CleanupLinks()
        {
            controlledParameters.Clear();
        }

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                template.FinalizeParameters(currentStep);
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }
    }
}
