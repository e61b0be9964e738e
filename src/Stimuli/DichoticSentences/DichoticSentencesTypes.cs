/*
 * Declares the sentence languages and the small interfaces through which dichotic tracks, language
 * pickers and language users are queried.
 */
using BGC.Audio;

namespace Stimuli.DichoticSentences
{
    public enum SentenceLanguage
    {
        English = 0,
        Spanish,
        /// <summary>
        /// MAX equals the language count, 2.
        /// </summary>
        MAX
    }

    public interface IDichoticTrack
    {
        bool IncludeTrack { get; }
        bool HasLevelRegulation();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }

    public interface IDichoticLanguageSelection
    {
        SentenceLanguage LanguageSelected();
    }

    public interface IDichoticLanguageUser
    {
        bool GetUsesLanguage(SentenceLanguage language);
    }
}
