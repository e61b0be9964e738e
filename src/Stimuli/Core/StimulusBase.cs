using System;
using BGC.Audio;
using BGC.Parameters;
using Stimuli;
using Stimuli.Transforms;

namespace Stimuli
{
    /// <summary>
    /// Base of every parameter group inside a stimulus collection.
    /// </summary>
    public abstract class StimulusPropertyGroup : CommonPropertyGroup
    {
    }

    /// <summary>
    /// A group that draws random values; StimulusCollection hands it its randomizer and its
    /// generation phases.
    /// </summary>
    public abstract class RandomizingStimulusPropertyGroup : StimulusPropertyGroup
    {
        private Func<Random> randomizer = () => new Random(CustomRandom.Next());

        protected Random Randomizer => randomizer();

        public void InitializeRandomizer(Func<Random> randomizer)
        {
            this.randomizer = randomizer;
        }

        public abstract void InitiatePhase(GenerationPhase phase);
    }

    /// <summary>
    /// One stimulus of a collection: its parameters, and the renderer that builds its sound.
    /// </summary>
    [StringFieldDisplay(nameof(ItemTitle), "Title", def: "Stimulus")]
    [BoolDisplay(nameof(ApplyToTargetInterval), "Apply To Target Interval", true)]
    public abstract class StimulusBase : StimulusPropertyGroup
    {
        [DisplayInputField(nameof(ItemTitle))]
        public string ItemTitle { get; set; }

        [DisplayInputField(nameof(ApplyToTargetInterval))]
        public bool ApplyToTargetInterval { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; }

        public abstract SoundBase ConstructSound();

        public virtual bool GetHasRequiredModules() => true;

        public virtual bool HasLevelRegulation() => TransformCollection.HasLevelRegulation();
    }
}

/// <summary>
/// Builds the sound of one stimulus; BuildBuffer makes the raw stream and the stimulus's own
/// transforms are applied on top. Global, as the sound panels using it import no Stimuli namespace.
/// </summary>
public abstract class SoundBase
{
    protected readonly StimulusBase stimBase;

    protected Random Randomizer { get; } = new Random(CustomRandom.Next());

    protected SoundBase(StimulusBase stimBase)
    {
        this.stimBase = stimBase;
    }

    /// <summary>
    /// Null when the stimulus does not sound in a target interval.
    /// </summary>
    public IBGCStream BuildStream(bool target = true, int index = 0)
    {
        if (target && !stimBase.ApplyToTargetInterval)
        {
            return null;
        }

        return stimBase.TransformCollection.ApplyTransforms(BuildBuffer(target, index), target);
    }

    protected abstract IBGCStream BuildBuffer(bool target, int index);

    public virtual void PrepareForBuilding() { }

    public virtual bool UtilizesDeferredFeature() => false;

    public virtual void UpdateDeferredDuration(double duration) { }
}
