/*
 * Chooses a talker at random from the ones ticked among eight checkboxes, and also carries a
 * talker language. GenerationFrequency sets how long a draw lasts. InitiatePhase draws once at
 * Application, and again at each Block or Iteration when that is the chosen frequency. GetTalker
 * returns the stored value, or draws afresh on every call when the frequency is Trial. Iteration
 * draws are held per thread, while Block and Application draws share one field.
 */
using System;
using System.Collections.Generic;
using BGC.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Talker", "CustomRandomSimpleTalker")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", GenerationPhase.Block, "GenFreq123")]
    [BoolDisplay("Talker0", "Talker 0 (Male)", true)]
    [BoolDisplay("Talker1", "Talker 1 (Male)", true)]
    [BoolDisplay("Talker2", "Talker 2 (Male)", true)]
    [BoolDisplay("Talker3", "Talker 3 (Male)", true)]
    [BoolDisplay("Talker4", "Talker 4 (Female)", true)]
    [BoolDisplay("Talker5", "Talker 5 (Female)", true)]
    [BoolDisplay("Talker6", "Talker 6 (Female)", true)]
    [BoolDisplay("Talker7", "Talker 7 (Female)", true)]
    [EnumDropdownDisplay("TalkerLanguage", "Language", TalkerLanguage.English, nameof(GetLanguages))]
    public class CustomRandomSimpleTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Backs the Talker0 to Talker7 properties. GetTalkers reads index i for the Talker value
        /// i.
        /// </summary>
        private readonly bool[] Talkers = new bool[8];

        [DisplayInputField("Talker0")]
        public bool Talker0 { get { return Talkers[0]; } set { Talkers[0] = value; } }

        [DisplayInputField("Talker1")]
        public bool Talker1 { get { return Talkers[1]; } set { Talkers[1] = value; } }

        [DisplayInputField("Talker2")]
        public bool Talker2 { get { return Talkers[2]; } set { Talkers[2] = value; } }

        [DisplayInputField("Talker3")]
        public bool Talker3 { get { return Talkers[3]; } set { Talkers[3] = value; } }

        [DisplayInputField("Talker4")]
        public bool Talker4 { get { return Talkers[4]; } set { Talkers[4] = value; } }

        [DisplayInputField("Talker5")]
        public bool Talker5 { get { return Talkers[5]; } set { Talkers[5] = value; } }

        [DisplayInputField("Talker6")]
        public bool Talker6 { get { return Talkers[6]; } set { Talkers[6] = value; } }

        [DisplayInputField("Talker7")]
        public bool Talker7 { get { return Talkers[7]; } set { Talkers[7] = value; } }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName())
            };
        }

        /// <summary>
        /// Lists the ticked talkers in enum order, so ticking Talker1, Talker4 and Talker6 gives
        /// three entries in that order. With none ticked, the list is empty.
        /// </summary>
        private List<Talker> GetTalkers()
        {
            List<Talker> talkers = new List<Talker>();

            for (Talker i = Talker._0; i < Talker.MAX; ++i)
                if (Talkers[(int)i])
                    talkers.Add(i);

            return talkers;
        }

        /// <summary>
        /// A new list is built for each draw, so checkbox changes take effect at the next draw.
        /// </summary>
        private Talker GetRandomValue()
        {
            return GetTalkers().GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Each thread sees its own value. It stays Talker.MAX until InitiatePhase(Iteration) runs
        /// on that thread while Iteration is the frequency.
        /// </summary>
        private readonly System.Threading.ThreadLocal<Talker> _threadLocalTalker = new System.Threading.ThreadLocal<Talker>(() => Talker.MAX);
        /// <summary>
        /// Shared by all threads. It is set at every Application phase and at each Block when Block
        /// is the frequency, and is Talker.MAX before the first Application.
        /// </summary>
        private Talker _talker = Talker.MAX;

        /// <summary>
        /// Trial does nothing here because, for that frequency, GetTalker draws on each call.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Application:
                    _talker = GetRandomValue();
                    break;
                case GenerationPhase.Iteration:
                    if (phase == GenerationFrequency)
                        _threadLocalTalker.Value = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                        _talker = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        List<Talker> ITalkerSelection.GetTalkers()
        {
            return GetTalkers();
        }

        /// <summary>
        /// With the Trial frequency every call draws again, so two calls in the same trial can
        /// return different talkers. The other frequencies return whatever InitiatePhase last
        /// stored.
        /// </summary>
        Talker ITalkerSelection.GetTalker()
        {
            switch (GenerationFrequency)
            {
                case GenerationPhase.Trial:
                    return GetRandomValue();
                case GenerationPhase.Iteration:
                    return _threadLocalTalker.Value;
                case GenerationPhase.Block:
                case GenerationPhase.Application:
                    return _talker;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {GenerationFrequency}");
                    return _talker;
            }
        }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage()
        {
            return TalkerLanguage;
        }
    }
}
