/*
 * Holds an ordered chain of stimulus transforms and runs a stream through it, passing each
 * transform the previous one's output and the unchanged target flag. LevelRegulatorTransform
 * normalizes the stream to a set level, and HasLevelRegulation reports whether the chain contains
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// An ordered list of transforms, each applied to the output of the one before.
    /// </summary>
    [PropertyChoiceTitle("Transforms", "TransformCollection")]
    public class TransformCollection : StimulusPropertyGroup
    {
        [AppendSelection(typeof(LevelRegulatorTransform))]
        public List<TransformBase> Transforms { get; set; }

        /// <summary>
        /// Order matters: a level regulation placed before another transform sets the level before
        /// that transform changes the stream. An empty list returns the input stream as is.
        /// </summary>
        public IBGCStream ApplyTransforms(IBGCStream stream, bool target)
        {
            foreach (TransformBase transform in Transforms)
            {
                stream = transform.ApplyTransform(stream, target);
            }

            return stream;
        }

        /// <summary>
        /// True if any entry is a LevelRegulatorTransform, wherever it sits in the list.
        /// </summary>
        public bool HasLevelRegulation() => Transforms.Any(x => x is LevelRegulatorTransform);
    }

    public abstract class TransformBase : StimulusPropertyGroup
    {
        public string ItemTitle { get; set; }

        public abstract IBGCStream ApplyTransform(IBGCStream stream, bool target);
    }

    /// <summary>
    /// Sets the presentation level of the stream it is given.
    /// </summary>
    [PropertyChoiceTitle("Level Regulation", "LevelRegulator")]
    [DoubleFieldDisplay(nameof(Level), "Level", def: 65.0, min: 0.0, max: 100.0, suffix: "dB SPL")]
    public class LevelRegulatorTransform : TransformBase
    {
        [DisplayInputField(nameof(Level))]
        public double Level { get; set; }

        public override IBGCStream ApplyTransform(IBGCStream stream, bool target)
        {
            // Level is in dB SPL, shown with default 65 and range 0 to 100.
            return stream.Normalize(Level);
        }
    }
}
