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
        /// <summary>Resets the run; guessRate is the chance of a correct guess (e.g. 1/15).</summary>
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
    /// with it: every step it takes is applied to all of them, or to none when one cannot take it.
    /// Higher steps are harder.
    /// </summary>
    public abstract class BinaryOutcomeAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm, IControlSource
    {
        private readonly List<ControlledParameterTemplate> controlledParameters = new List<ControlledParameterTemplate>();

        protected int currentStep;
        protected int trials;
        protected double guessRate;
        /// <summary>Set when the last step asked for was refused by a controlled parameter.</summary>
        protected bool atBound;

        public void Initialize(double guessRate)
        {
            this.guessRate = guessRate;
            trials = 0;
            atBound = false;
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
            int nextStep = NextStep(correct);
            atBound = !controlledParameters.TrueForAll(x => x.CouldStepTo(nextStep));
            if (!atBound)
            {
                currentStep = nextStep;
                controlledParameters.ForEach(x => x.StepTo(nextStep));
            }
        }

        /// <summary>Clears the run state and returns the first step.</summary>
        protected abstract int Reset();

        /// <summary>Records a result and returns the step for the next trial.</summary>
        protected abstract int NextStep(bool correct);

        /// <summary>The result handed to FinalizeParameters (e.g. a threshold step).</summary>
        protected virtual double GetOutputStepValue() => currentStep;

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
                template.FinalizeParameters(GetOutputStepValue());
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }
    }
}
