/*
 * Picks a callsign at random from all values from Charlie up to MAX, with an option never to
 * repeat the previous one. InitiatePhase stores each draw in one field and GetCallsign only
 * returns it, so the value stays fixed between draws.
 */
using System.Collections.Generic;

using BGC.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Callsign", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", GenerationPhase.Block, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        /// <summary>
        /// Every callsign from Charlie up to MAX is included; nothing is filtered here.
        /// </summary>
        private List<Callsign> GetCallsigns()
        {
            List<Callsign> callsigns = new List<Callsign>();

            for (Callsign i = Callsign.Charlie; i < Callsign.MAX; ++i)
                callsigns.Add(i);

            return callsigns;
        }

        /// <summary>
        /// With ExcludePrevious, the current callsign is removed before the draw, so two draws in a
        /// row differ. On the first draw _callsign is MAX, which is not in the list, so nothing is
        /// removed.
        /// </summary>
        private Callsign GetRandomValue()
        {
            List<Callsign> callsigns = GetCallsigns();

            if (ExcludePrevious)
                callsigns.Remove(_callsign);

            return callsigns.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Stays MAX until the first Application phase.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;

        /// <summary>
        /// A new callsign is drawn at Application, and at Block or Trial when that is the chosen
        /// frequency. Iteration keeps the current one.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Application:
                    _callsign = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                        _callsign = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                        _callsign = GetRandomValue();
                    break;
                case GenerationPhase.Iteration:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            return GetCallsigns();
        }

        /// <summary>
        /// No draw happens here.
        /// </summary>
        Callsign ICallsignSelection.GetCallsign()
        {
            return _callsign;
        }
    }
}
