/*
 * Base for pod stages that holds the chosen oscillator presentation and passes playback, the
 * presentation level and the duration through to it.
 */
using BGC.Parameters;
using System.Threading.Tasks;
using GeneralPartLog = BGC.Logging.GeneralPartLog;

namespace Stimuli.Pod
{
	public abstract class PodStageInfo : ControlledStageInfo
    {
        [OverrideDefaultOrdering(10)]
        [AppendSelection(typeof(PodOscillatorPulsed))]
        public IPodOscillatorPresentationType OscillatorPresentation { get; set; }

        public Task PlayStimulusAsync(PodAwareClipPlayer clipPlayer, GeneralPartLog logFile)
        {
            // The task returned is the presentation's own, so awaiting it covers the padding,
            // playback and logging done there.
            return OscillatorPresentation.PlayStimulusAsync(clipPlayer, logFile);
        }

        /// <summary>
        /// Always reports after local parameters are finalized.
        /// </summary>
        public double PresentationLevel => OscillatorPresentation.PresentationLevel;
        /// <summary>
        /// Computed anew by the presentation on each read.
        /// </summary>
        public double DurationMS => OscillatorPresentation.DurationMS;
    }
}
