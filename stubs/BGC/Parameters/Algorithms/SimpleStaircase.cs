// Replaces the maker's simple and staged staircase algorithms.
using System;
using System.Collections.Generic;

namespace BGC.Parameters.Algorithms.SimpleStaircase
{
    /// <summary>
    /// N-down/1-up staircase: CorrectToStepUp correct answers in a row step up (harder), a miss steps
    /// down; done after ReversalsToEnd reversals or MaxTrials trials.
    /// </summary>
    [PropertyChoiceTitle("Simple Staircase", "SimpleStaircase")]
    [IntFieldDisplay("InitialStep", "Initial Step", def: 0)]
    [IntFieldDisplay("StepSize", "Step Size", def: 1)]
    [IntFieldDisplay("CorrectToStepUp", "Correct Responses To Step Up", def: 2)]
    [IntFieldDisplay("ReversalsToEnd", "Reversals To End", def: 8)]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", def: 60)]
    public class SimpleStaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUp { get; set; }

        [DisplayInputField("ReversalsToEnd")]
        public int ReversalsToEnd { get; set; }

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; }

        protected readonly List<int> reversalSteps = new List<int>();
        private int correctRun;
        private int lastDirection;

        public override bool IsDone() => reversalSteps.Count >= ReversalsToEnd || trials >= MaxTrials;

        protected virtual int GetStepSize() => StepSize;

        protected override int Reset()
        {
            reversalSteps.Clear();
            correctRun = 0;
            lastDirection = 0;
            return InitialStep;
        }

        protected override int NextStep(bool correct)
        {
            int direction = -1;
            if (correct)
            {
                if (++correctRun < CorrectToStepUp)
                {
                    return currentStep;
                }
                direction = 1;
            }
            correctRun = 0;

            if (lastDirection != 0 && direction != lastDirection)
            {
                reversalSteps.Add(currentStep);
            }
            lastDirection = direction;
            return currentStep + direction * GetStepSize();
        }
    }
}

namespace BGC.Parameters.Algorithms.StagedStaircase
{
    using BGC.Parameters.Algorithms.SimpleStaircase;

    /// <summary>
    /// A staircase whose step size starts at InitialStepSize and halves after every ReversalsPerStage
    /// reversals down to 1; done after ReversalsToEnd further reversals at size 1 (or MaxTrials).
    /// </summary>
    [PropertyChoiceTitle("Staged Staircase", "StagedStaircase")]
    [IntFieldDisplay("InitialStepSize", "Initial Step Size", def: 4)]
    [IntFieldDisplay("ReversalsPerStage", "Reversals Per Stage", def: 2)]
    [IntFieldDisplay("ReversalsToEnd", "Final Reversals To End", def: 6)]
    public class StagedStaircaseAlgorithm : SimpleStaircaseAlgorithm
    {
        [DisplayInputField("InitialStepSize")]
        public int InitialStepSize { get; set; }

        [DisplayInputField("ReversalsPerStage")]
        public int ReversalsPerStage { get; set; }

        private int Stage => reversalSteps.Count / ReversalsPerStage;

        private int FinalStage => System.Numerics.BitOperations.Log2((uint)InitialStepSize);

        protected override int GetStepSize() => Math.Max(1, InitialStepSize >> Math.Min(Stage, 30));

        public override bool IsDone() =>
            reversalSteps.Count - FinalStage * ReversalsPerStage >= ReversalsToEnd || trials >= MaxTrials;
    }
}
