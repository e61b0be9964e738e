/*
 * Supplies the two timing options a pulsed pod presentation can use to add silence before and
 * after its tone. The no-adjustment option adds nothing. The padded option takes its leading and
 * trailing durations and, when these plus the tone fall short of a desired total, adds the
 * shortfall evenly to both ends.
 */
using BGC.Parameters;
using Stimuli.Transforms;

namespace Stimuli.Pod
{
    [PropertyChoiceTitle("No Adjustment")]
    public class StimulusTimingNoAdjustment : CommonPropertyGroup, IStimulusTimingAdjustment
    {
        /// <summary>
        /// The stimulus duration is ignored; both paddings are always zero.
        /// </summary>
        public (double leadingPadding, double trailingPadding) GetPadding(double _)
        {
            return (0, 0);
        }
    }

    [PropertyChoiceTitle("Padded")]
    public class StimulustTimingPadded : CommonPropertyGroup, IStimulusTimingAdjustment
    {
        [AppendSelection(typeof(FixedPaddingDuration), typeof(DisabledPaddingDuration), typeof(RovingPaddingDuration), typeof(ControlledPaddingDuration))]
        [PropertyGroupTitle("Leading Padding Duration", "")]
        public IPaddingDuration LeadingPaddingDuration { get; set; }

        [AppendSelection(typeof(FixedPaddingDuration), typeof(DisabledPaddingDuration), typeof(RovingPaddingDuration), typeof(ControlledPaddingDuration))]
        [PropertyGroupTitle("Trailing Padding Duration", "")]
        public IPaddingDuration TrailingPaddingDuration { get; set; }

        [AppendSelection(typeof(FixedSimpleStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledSimpleStimulusDuration))]
        public ISimulusDuration StimulusDuration { get; set; }

        public (double leadingPadding, double trailingPadding) GetPadding(double stimulusDuration)
        {
            double leadingPadding = LeadingPaddingDuration.GetDuration();
            double trailingPadding = TrailingPaddingDuration.GetDuration();

            // Asked with useMOCR: true; the returned value is the total length the padded stimulus
            // should reach.
            double desiredStimulusDuration = StimulusDuration.GetStimulusDuration(useMOCR: true);
            double stimulusExpectedLength = leadingPadding + stimulusDuration + trailingPadding;

            // Example: leading 100, trailing 50, tone 1125 and desired 2000 give an expected 1275,
            // so 362.5 is added to each end, giving 462.5 and 412.5 for a total of 2000. When the
            // expected length already meets or exceeds the desired one, the paddings are returned
            // unchanged and nothing is trimmed.
            if (stimulusExpectedLength < desiredStimulusDuration)
            {
                // if the expected stimulus length is shorter than the desired, 
                // add a little bit of silence to both ends so that
                //  their total durations are equal.

                // we don't want to modify the middle part in case we have an active controller there...
                double paddings = (desiredStimulusDuration - stimulusExpectedLength) * 0.5;
                leadingPadding += paddings;
                trailingPadding += paddings;

            }

            return (leadingPadding, trailingPadding);
        }
    }
}
