/*
 * Target track settings that forward every interface call to a chosen talker selection, callsign
 * selection or transform collection. The track keeps no state of its own.
 */
using BGC.Parameters;
using BGC.Audio;

using Stimuli.Transforms;

using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    public class TargetCRMPipesTrack : StimulusPropertyGroup, ITargetPipesTrack
    {
        /// <summary>
        /// AppendSelection lists the types a user may pick for each slot.
        /// </summary>
        [AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(FixedCallsign), typeof(RandomCallsign), typeof(CustomRandomCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TargetTransforms { get; set; }

        TransformCollection ITargetPipesTrack.GetTargetTransforms()
        {
            return TargetTransforms;
        }

        /// <summary>
        /// Level regulation depends only on the target transforms.
        /// </summary>
        bool ICommonTargetTrack.HasLevelRegulation()
        {
            return TargetTransforms.HasLevelRegulation();
        }

        /// <summary>
        /// Each call goes to the selection, so whether the talker changes between calls depends on
        /// that selection's generation rules.
        /// </summary>
        Talker ICommonTargetTrack.GetTalker()
        {
            return TalkerSelection.GetTalker();
        }

        TalkerLanguage ICommonTargetTrack.GetTalkerLanguage()
        {
            return TalkerSelection.GetTalkerLanguage();
        }

        Callsign ICommonTargetTrack.GetCallsign()
        {
            return CallsignSelection.GetCallsign();
        }

        List<Talker> ICommonTargetTrack.GetTalkers()
        {
            return TalkerSelection.GetTalkers();
        }

        List<Callsign> ICommonTargetTrack.GetCallsigns()
        {
            return CallsignSelection.GetCallsigns();
        }

        /// <summary>
        /// target is passed through to the transforms unchanged.
        /// </summary>
        IBGCStream ICommonTargetTrack.ApplyTransforms(IBGCStream inputStream, bool target)
        {
            return TargetTransforms.ApplyTransforms(inputStream, target);
        }
    }
}
