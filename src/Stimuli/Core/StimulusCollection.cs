using System;
using System.Collections.Generic;
using BGC.Parameters;
using Stimuli.DichoticSentences;
using Stimuli.Transforms;

namespace Stimuli
{
    /// <summary>
    /// The stimuli of an assessment and the transforms applied to their sum.
    /// </summary>
    public class StimulusCollection : CommonPropertyGroup
    {
        [AppendSelection(typeof(DichoticSentencesStimulus))]
        public List<StimulusBase> Stimuli { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; }

        public StimulusCollectionRenderer ConstructSound(int maxStimuli)
        {
            return new StimulusCollectionRenderer(this, maxStimuli);
        }

        public void InitializeAllRandomizers(Func<Random> randomizer)
        {
            foreach (RandomizingStimulusPropertyGroup group in this.GetNestedGroups<RandomizingStimulusPropertyGroup>())
            {
                group.InitializeRandomizer(randomizer);
            }
        }

        /// <summary>
        /// The renderer's build phases reach the groups as the phases they regenerate on: evaluating
        /// operators starts the application, a new stimulus set a block, and each build (one per
        /// thread) an iteration.
        /// </summary>
        public void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.EvaluateOperators: phase = GenerationPhase.Application; break;
                case GenerationPhase.GenerateNewStimuli: phase = GenerationPhase.Block; break;
                case GenerationPhase.PerformFilters: phase = GenerationPhase.Iteration; break;
            }

            foreach (RandomizingStimulusPropertyGroup group in this.GetNestedGroups<RandomizingStimulusPropertyGroup>())
            {
                group.InitiatePhase(phase);
            }
        }
    }
}
