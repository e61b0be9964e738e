// Replaces the maker's BGC.Parameters controlled-parameter support: parameters stepped by a control source.
using System;
using System.Collections.Generic;
using BGC.Scripting;

namespace BGC.Parameters
{
    /// <summary>
    /// Complete is 0, so flags OR'd into it are kept.
    /// </summary>
    [Flags]
    public enum StepStatus
    {
        Complete = 0,
        NotComplete = 1
    }

    /// <summary>
    /// A parameter whose value follows an integer step set by its control source (an algorithm or a
    /// task). Subclasses map the step to their value; every step is allowed.
    /// </summary>
    public abstract class ControlledParameterTemplate : CommonPropertyGroup
    {
        /// <summary>The step last applied.</summary>
        protected int currentStep;

        public bool CouldStepTo(int stepNumber) => true;

        public StepStatus StepTo(int stepNumber)
        {
            currentStep = stepNumber;
            return StepStatus.Complete;
        }

        /// <summary>
        /// Called with the source's last step before outputs are populated; the step is already applied.
        /// </summary>
        public void FinalizeParameters(double stepValue)
        {
        }

        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext)
        {
            this.PopulateScriptOutputs(scriptContext);
        }
    }

    /// <summary>
    /// Steps the controlled parameters registered with it.
    /// </summary>
    public interface IControlSource
    {
        int GetSourceCount();
        string GetSourcePathDisplayName(int index);
        void RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates);
        void CleanupLinks();
        void PopulateScriptContext(GlobalRuntimeContext scriptContext);
    }
}
