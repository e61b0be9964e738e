using System.Collections.Generic;
using BGC.Audio;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    public enum Talker
    {
        _0 = 0, _1, _2, _3, _4, _5, _6, _7,
        MAX
    }

    public enum TalkerLanguage
    {
        English = 0,
        Spanish,
        MAX
    }

    public enum Callsign
    {
        Charlie = 0, Ringo, Laker, Hopper, Arrow, Tiger, Eagle, Baron,
        MAX
    }

    public enum SelectionColor
    {
        Blue = 0, Red, White, Green,
        MAX
    }

    public enum SelectionNumber
    {
        One = 0, Two, Three, Four, Five, Six, Seven, Eight,
        MAX
    }

    public static class TalkerLanguageExtensions
    {
        public static string ToDisplayName(this TalkerLanguage language) => language.ToString();
    }

    public interface ITalkerSelection
    {
        List<Talker> GetTalkers();
        Talker GetTalker();
        TalkerLanguage GetTalkerLanguage();
    }

    public interface ICallsignSelection
    {
        List<Callsign> GetCallsigns();
        Callsign GetCallsign();
    }

    public interface INumberSelection
    {
        SelectionNumber GetSelectionNumber();
        List<SelectionNumber> GetSelectionNumbers();
    }

    public interface IColorSelection
    {
        SelectionColor GetSelectionColor();
        List<SelectionColor> GetSelectionColors();
    }

    public interface ICommonTargetTrack
    {
        bool HasLevelRegulation();
        Talker GetTalker();
        TalkerLanguage GetTalkerLanguage();
        Callsign GetCallsign();
        List<Talker> GetTalkers();
        List<Callsign> GetCallsigns();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }

    public interface ITargetTrack : ICommonTargetTrack
    {
        TransformCollection GetTargetTransforms();
        SelectionColor GetColor();
        SelectionNumber GetNumber();
        List<SelectionColor> GetColors();
        List<SelectionNumber> GetNumbers();
    }

    public interface ITargetPipesTrack : ICommonTargetTrack
    {
        TransformCollection GetTargetTransforms();
    }

    // Choices named only in the tracks' selection lists; no job runs them.
    public class CustomRandomTalker { }
    public class RandomTalker { }
    public class FixedTalker { }
    public class FixedCallsign { }
    public class CustomRandomCallsign { }
    public class RandomNumberSelection { }
    public class FixedNumberSelection { }
    public class CustomRandomNumberSelection { }
    public class RandomColorSelection { }
    public class FixedColorSelection { }
    public class CustomRandomColorSelection { }

    // Renderers of the spatial-release tasks, looked up by StimulusCollectionRenderer; no job builds them.
    public class SpatialReleaseRenderer { }
    public class SpatialReleasePipesRenderer { }
}

namespace Stimuli.DigitSequence
{
    // Renderer of the digit-sequence task, looked up by StimulusCollectionRenderer; no job builds it.
    public class DigitSequenceRenderer { }
}

namespace Stimuli.SessionPlanning
{
    // Named by a using line of StimulusCollectionRenderer only.
    internal static class SessionPlanningNamespace { }
}

namespace SoundParameters
{
    // Named by a using line of StimulusCollectionRenderer only.
    internal static class SoundParametersNamespace { }
}
