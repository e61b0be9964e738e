// Replaces the maker's Hughson-Westlake, fixed, progressive, constant-stimulus, adaptive-scan and scripted algorithms.
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;

namespace BGC.Parameters.Algorithms.ModifiedHughsonWestlake
{
    /// <summary>
    /// Audiometric search: a heard tone steps up (quieter) by StepAfterHit, a miss steps down by
    /// StepAfterMiss; done when a step is heard twice on ascending runs (a hit right after a miss),
    /// or after MaxTrials.
    /// </summary>
    [PropertyChoiceTitle("Modified Hughson-Westlake", "ModifiedHughsonWestlake")]
    [IntFieldDisplay("InitialStep", "Initial Step", def: 0)]
    [IntFieldDisplay("StepAfterHit", "Step After Hit", def: 2)]
    [IntFieldDisplay("StepAfterMiss", "Step After Miss", def: 1)]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", def: 40)]
    public class ModifiedHughsonWestlakeAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepAfterHit")]
        public int StepAfterHit { get; set; }

        [DisplayInputField("StepAfterMiss")]
        public int StepAfterMiss { get; set; }

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; }

        private readonly Dictionary<int, int> ascendingHits = new Dictionary<int, int>();
        private bool lastWasMiss;
        private bool found;

        public override bool IsDone() => found || trials >= MaxTrials;

        protected override int Reset()
        {
            ascendingHits.Clear();
            lastWasMiss = false;
            found = false;
            return InitialStep;
        }

        protected override int NextStep(bool correct)
        {
            if (!correct)
            {
                lastWasMiss = true;
                return currentStep - StepAfterMiss;
            }
            if (lastWasMiss)
            {
                ascendingHits.TryGetValue(currentStep, out int hits);
                ascendingHits[currentStep] = ++hits;
                if (hits >= 2)
                {
                    found = true;
                    return currentStep;
                }
            }
            lastWasMiss = false;
            return currentStep + StepAfterHit;
        }
    }
}

namespace BGC.Parameters.Algorithms.FixedPresentation
{
    /// <summary>
    /// TrialCount trials, all at Step.
    /// </summary>
    [PropertyChoiceTitle("Fixed Presentation", "FixedPresentation")]
    [IntFieldDisplay("Step", "Step", def: 0)]
    [IntFieldDisplay("TrialCount", "Trial Count", def: 10)]
    public class FixedPresentationAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("Step")]
        public int Step { get; set; }

        [DisplayInputField("TrialCount")]
        public int TrialCount { get; set; }

        public override bool IsDone() => trials >= TrialCount;

        protected override int Reset() => Step;

        protected override int NextStep(bool correct) => Step;
    }
}

namespace BGC.Parameters.Algorithms.Progressive
{
    /// <summary>
    /// Steps up by StepSize after every trial until MissesToEnd misses or MaxTrials.
    /// </summary>
    [PropertyChoiceTitle("Progressive", "Progressive")]
    [IntFieldDisplay("InitialStep", "Initial Step", def: 0)]
    [IntFieldDisplay("StepSize", "Step Size", def: 1)]
    [IntFieldDisplay("MissesToEnd", "Misses To End", def: 2)]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", def: 40)]
    public class ProgressiveAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("MissesToEnd")]
        public int MissesToEnd { get; set; }

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; }

        private int misses;

        public override bool IsDone() => misses >= MissesToEnd || trials >= MaxTrials;

        protected override int Reset()
        {
            misses = 0;
            return InitialStep;
        }

        protected override int NextStep(bool correct)
        {
            if (!correct)
            {
                misses++;
            }
            return currentStep + StepSize;
        }
    }
}

namespace BGC.Parameters.Algorithms.ConstantStimulus
{
    /// <summary>
    /// Method of constant stimuli: each of StepCount steps from FirstStep is presented TrialsPerStep
    /// times in random order.
    /// </summary>
    [PropertyChoiceTitle("Constant Stimulus", "ConstantStimulus")]
    [IntFieldDisplay("FirstStep", "First Step", def: 0)]
    [IntFieldDisplay("StepCount", "Step Count", def: 5)]
    [IntFieldDisplay("TrialsPerStep", "Trials Per Step", def: 4)]
    public class ConstantStimulusAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("FirstStep")]
        public int FirstStep { get; set; }

        [DisplayInputField("StepCount")]
        public int StepCount { get; set; }

        [DisplayInputField("TrialsPerStep")]
        public int TrialsPerStep { get; set; }

        private readonly List<int> order = new List<int>();

        public override bool IsDone() => trials >= order.Count;

        protected override int Reset()
        {
            Random random = new Random();
            order.Clear();
            order.AddRange(Enumerable.Range(FirstStep, StepCount)
                .SelectMany(step => Enumerable.Repeat(step, TrialsPerStep))
                .OrderBy(_ => random.Next()));
            return order[0];
        }

        protected override int NextStep(bool correct) => trials < order.Count ? order[trials] : currentStep;
    }
}

namespace BGC.Parameters.Algorithms.AdaptiveScan
{
    /// <summary>
    /// Bisection between MinStep and MaxStep: a correct answer raises the lower bound to the tested
    /// step, a miss lowers the upper bound; done when they meet or after MaxTrials.
    /// </summary>
    [PropertyChoiceTitle("Adaptive Scan", "AdaptiveScan")]
    [IntFieldDisplay("MinStep", "Minimum Step", def: 0)]
    [IntFieldDisplay("MaxStep", "Maximum Step", def: 32)]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", def: 20)]
    public class AdaptiveScanAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("MinStep")]
        public int MinStep { get; set; }

        [DisplayInputField("MaxStep")]
        public int MaxStep { get; set; }

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; }

        private int low;
        private int high;

        public override bool IsDone() => high - low <= 1 || trials >= MaxTrials;

        protected override int Reset()
        {
            low = MinStep;
            high = MaxStep;
            return (low + high) / 2;
        }

        protected override int NextStep(bool correct)
        {
            if (correct)
            {
                low = currentStep;
            }
            else
            {
                high = currentStep;
            }
            return (low + high) / 2;
        }
    }
}

namespace BGC.Parameters.Algorithms.Scripted
{
    /// <summary>
    /// StepScript sets "step" after each trial from "step", "correct" and "trials"; the run is done
    /// when EndCondition is true.
    /// </summary>
    [PropertyChoiceTitle("Scripted", "Scripted")]
    [IntFieldDisplay("InitialStep", "Initial Step", def: 0)]
    [MultiLineStringFieldDisplay("StepScript", "Step Script", def: "step = correct ? step + 1 : step - 1;")]
    [StringFieldDisplay("EndCondition", "End Condition", def: "trials >= 20")]
    public class ScriptedAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepScript")]
        public string StepScript { get; set; }

        [DisplayInputField("EndCondition")]
        public string EndCondition { get; set; }

        private ScriptRuntimeContext context;

        public override bool IsDone()
        {
            context.DeclareLocal("trials", trials);
            return Script.Parse(EndCondition).Evaluate<bool>(context);
        }

        protected override int Reset()
        {
            context = new ScriptRuntimeContext(new GlobalRuntimeContext());
            return InitialStep;
        }

        protected override int NextStep(bool correct)
        {
            context.DeclareLocal("step", currentStep);
            context.DeclareLocal("correct", correct);
            context.DeclareLocal("trials", trials);
            Script.Parse(StepScript).Execute(context);
            return Convert.ToInt32(context.Evaluate("step"));
        }
    }
}
