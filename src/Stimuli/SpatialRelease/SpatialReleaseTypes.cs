/*
 * Declares the choice values of the spatial-release tasks (talker, language, callsign, colour,
 * number) and the interfaces through which track settings report them. Each enum ends in MAX,
 * which RandomEnumSelection drops by name, so it is never drawn or listed. RandomEnumSelection
 * keeps one drawn value in a protected field and redraws it at the Application and Block phases.
 * RandomNumberSelection and RandomColorSelection return that value through their interface
 * methods. FixedCallsign instead returns its set property while still listing every callsign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    public enum Talker
    {
        _0 = 0, _1, _2, _3, _4, _5, _6, _7,
        /// <summary>
        /// MAX equals the count of the values before it, here 8. GetValues removes it by its name,
        /// so it must keep the name MAX to stay out of every list and draw.
        /// </summary>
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
        /// <summary>
        /// Returns the enum name exactly as written, e.g. "Spanish".
        /// </summary>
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

    /// <summary>
    /// ApplyTransforms has the same shape as TransformCollection.ApplyTransforms, with the flag
    /// telling whether the stream is the target.
    /// </summary>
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

    /// <summary>
    /// The tracks' first talker choice: a random pick among the checked talkers.
    /// </summary>
    [PropertyChoiceTitle("Custom Random Talker", "CustomRandomTalker")]
    public class CustomRandomTalker : CustomRandomSimpleTalker { }

    [PropertyChoiceTitle("Fixed Callsign", "FixedCallsign")]
    [EnumDropdownDisplay(nameof(Callsign), "Callsign", Callsign.Charlie, "")]
    public class FixedCallsign : StimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField(nameof(Callsign))]
        public Callsign Callsign { get; set; }

        /// <summary>
        /// Returns every callsign except MAX, not only the fixed one, while GetCallsign returns
        /// just the set value.
        /// </summary>
        List<Callsign> ICallsignSelection.GetCallsigns() => RandomEnumSelection<Callsign>.GetValues();

        Callsign ICallsignSelection.GetCallsign() => Callsign;
    }

    /// <summary>
    /// One of all the values, drawn at the start and again for each block.
    /// </summary>
    public abstract class RandomEnumSelection<T> : RandomizingStimulusPropertyGroup where T : struct, Enum
    {
        protected T value;

        /// <summary>
        /// Filters by name, not by value. Enum.GetValues&lt;T&gt; yields values in ascending order,
        /// so SelectionColor gives Blue, Red, White, Green. A new list is built on each call.
        /// </summary>
        public static List<T> GetValues() => Enum.GetValues<T>().Where(x => x.ToString() != "MAX").ToList();

        /// <summary>
        /// Draws only at the Application and Block phases; in any other phase value keeps its last
        /// draw. Before the first draw it holds default(T), the zero member, e.g. One for
        /// SelectionNumber.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            if (phase == GenerationPhase.Application || phase == GenerationPhase.Block)
            {
                // The draw goes through the group's Randomizer, so it follows that random source
                // rather than a fresh one.
                value = GetValues().GetRandomElement(Randomizer);
            }
        }
    }

    [PropertyChoiceTitle("Random Number", "RandomNumberSelection")]
    public class RandomNumberSelection : RandomEnumSelection<SelectionNumber>, INumberSelection
    {
        /// <summary>
        /// The value drawn at the most recent Application or Block phase.
        /// </summary>
        SelectionNumber INumberSelection.GetSelectionNumber() => value;

        /// <summary>
        /// The full option list, independent of which value was drawn.
        /// </summary>
        List<SelectionNumber> INumberSelection.GetSelectionNumbers() => GetValues();
    }

    [PropertyChoiceTitle("Random Color", "RandomColorSelection")]
    public class RandomColorSelection : RandomEnumSelection<SelectionColor>, IColorSelection
    {
        SelectionColor IColorSelection.GetSelectionColor() => value;

        List<SelectionColor> IColorSelection.GetSelectionColors() => GetValues();
    }

    // Further choices named only in the tracks' selection lists; no job picks them.
    public class RandomTalker { }
    public class FixedTalker { }
    public class CustomRandomCallsign { }
    public class FixedNumberSelection { }
    public class CustomRandomNumberSelection { }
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

// Named by using lines of StimulusCollectionRenderer only.
namespace Stimuli.SessionPlanning { }
namespace SoundParameters { }
