/*
 * Target track settings for talker, callsign, number and color, each held by a chosen selection
 * object, plus a transform collection. Every interface method forwards to one of these, so the
 * values a caller sees, and when they change, come from the selected implementations. The track
 * itself stores nothing.
 */
using System.Collections.Generic;

using BGC.Parameters;
using BGC.Audio;

using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    public class TargetCRMTrack : StimulusPropertyGroup, ITargetTrack
    {
        [AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(FixedCallsign), typeof(RandomCallsign), typeof(CustomRandomCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        /// <summary>
        /// Number and color are extra here compared with the pipes track. They back the
        /// ITargetTrack members GetNumber, GetNumbers, GetColor and GetColors.
        /// </summary>
        [AppendSelection(typeof(RandomNumberSelection), typeof(FixedNumberSelection), typeof(CustomRandomNumberSelection))]
        public INumberSelection NumberSelection { get; set; }

        [AppendSelection(typeof(RandomColorSelection), typeof(FixedColorSelection), typeof(CustomRandomColorSelection))]
        public IColorSelection ColorSelection { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TargetTransforms { get; set; }

        TransformCollection ITargetTrack.GetTargetTransforms()
        {
            return TargetTransforms;
        }

        /// <summary>
        /// Level regulation depends only on TargetTransforms, not on the talker, callsign, number
        /// or color choices.
        /// </summary>
        bool ICommonTargetTrack.HasLevelRegulation()
        {
            return TargetTransforms.HasLevelRegulation();
        }

        Talker ICommonTargetTrack.GetTalker()
        {
            // Each call goes to the selection, so whether the talker changes between calls depends
            // on that selection's generation rules; the same holds for callsign, color and number.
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

        SelectionColor ITargetTrack.GetColor()
        {
            return ColorSelection.GetSelectionColor();
        }

        SelectionNumber ITargetTrack.GetNumber()
        {
            return NumberSelection.GetSelectionNumber();
        }

        List<Talker> ICommonTargetTrack.GetTalkers()
        {
            return TalkerSelection.GetTalkers();
        }

        List<Callsign> ICommonTargetTrack.GetCallsigns()
        {
            return CallsignSelection.GetCallsigns();
        }

        List<SelectionColor> ITargetTrack.GetColors()
        {
            return ColorSelection.GetSelectionColors();
        }

        List<SelectionNumber> ITargetTrack.GetNumbers()
        {
            return NumberSelection.GetSelectionNumbers();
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
