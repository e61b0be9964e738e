/*
 * Setting groups used by the dichotic sentences stimulus. DichoticTrack pairs an include flag with
 * a transform collection and passes the interface calls straight to those transforms.
 * DichoticLanguageSelector stores the chosen sentence language and lists English and Spanish as
 * the choices for its dropdown.
 */
using BGC.Audio;
using BGC.Parameters;
using Stimuli.Transforms;

namespace Stimuli.DichoticSentences
{
    /// <summary>
    /// The displayed default of true matches the initial IncludeTrack value, so a new track starts
    /// out included.
    /// </summary>
    [BoolDisplay("IncludeTrack", "Include Track", true)]
    public class DichoticTrack : StimulusPropertyGroup, IDichoticTrack
    {
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TrackTransforms { get; set; }

        [DisplayInputField("IncludeTrack")]
        public bool IncludeTrack { get; set; } = true;

        /// <summary>
        /// Explicit interface members, reachable only through IDichoticTrack.
        /// </summary>
        bool IDichoticTrack.HasLevelRegulation()
        {
            return TrackTransforms.HasLevelRegulation();
        }

        IBGCStream IDichoticTrack.ApplyTransforms(IBGCStream inputStream, bool target)
        {
            return TrackTransforms.ApplyTransforms(inputStream, target);
        }
    }

    [EnumDropdownDisplay("SentenceLanguage", "Language", SentenceLanguage.English, "GetSentenceLanguages")]
    public class DichoticLanguageSelector : StimulusPropertyGroup, IDichoticLanguageSelection
    {
        [DisplayInputField("SentenceLanguage")]
        public SentenceLanguage DichoticSentenceLanguage { get; set; }

        /// <summary>
        /// Named in the EnumDropdownDisplay attribute above as the source of the dropdown choices.
        /// Each choice pairs the enum's integer value with its name.
        /// </summary>
        public static System.Collections.Generic.List<ValueNamePair> GetSentenceLanguages()
        {
            return new System.Collections.Generic.List<ValueNamePair>
            {
                new ValueNamePair((int)SentenceLanguage.English, SentenceLanguage.English.ToString()),
                new ValueNamePair((int)SentenceLanguage.Spanish, SentenceLanguage.Spanish.ToString())
            };
        }

        SentenceLanguage IDichoticLanguageSelection.LanguageSelected()
        {
            return DichoticSentenceLanguage;
        }
    }
}
