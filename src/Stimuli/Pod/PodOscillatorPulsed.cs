/*
 * Plays a pulsed pure tone on the pod: a number of equal tone pulses separated by silent gaps, at
 * an audiometric level on a chosen channel. A run's length is the pulse train plus any padding
 * from the timing adjustment. PlayStimulusAsync waits out the leading padding, builds and plays
 * the oscillator presentation, logs what was played, and then waits out the trailing padding.
 * DurationMS computes the same total from the current settings without playing anything.
 */
using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.Parameters;
using BGC.Utility;
using LightJson;
using Stimuli.Synthesized;
using Stimuli.Transforms;
using Stimuli.Transforms.Audiometry;
using System;
using System.Threading.Tasks;
using GeneralPartLog = BGC.Logging.GeneralPartLog;


namespace Stimuli.Pod
{
    [PropertyChoiceTitle("Pulsed")]
    [IntFieldDisplay(nameof(PulsePresentTimeMS), "Pulse Present Time", def: 225, min: 200, max: 10000, suffix: "ms")]
    [IntFieldDisplay(nameof(PulseMuteTimeMS), "Pulse Mute Time", def: 225, min: 200, max: 10000, suffix: "ms")]
    [EnumDropdownDisplay( nameof( PresentationChannel ), "Presentation Channel", def: 0, valuesProvider: "AudioChannelLRBPresentationNames")]
    public class PodOscillatorPulsed : CommonPropertyGroup, IPodOscillatorPresentationType
    {
        [AppendSelection(typeof(FixedFrequency), typeof(Roving123Frequency), typeof(ControlledFrequency))]
        [PropertyGroupTitle("Frequency", "")]
        public IFrequency Frequency { get; set; }

        [AppendSelection(typeof(FixedCycleCount), typeof(RovingCycleCount), typeof(ControlledCycleCount))]
        public ICycleCount CycleCount { get; set; }

        [DisplayInputField(nameof(PulsePresentTimeMS))]
        public int PulsePresentTimeMS { get; set; }

        [DisplayInputFieldKey(nameof(PulsePresentTimeMS))]
        public string PulsePresentTimeMSKey { get; set; }

        [DisplayInputField(nameof(PulseMuteTimeMS))]
        public int PulseMuteTimeMS { get; set; }

        [DisplayInputFieldKey(nameof(PulseMuteTimeMS))]
        public string PulseMuteTimeMSKey { get; set; }

        [AppendSelection(typeof(FixedAudiometricStimulusLevel), typeof(RovingAudiometricStimulusLevel), typeof(ControlledAudiometricStimulusLevel))]
        public IAudiometricStimulusLevel StimulusLevel { get; set; }

        [DisplayInputField(nameof(PresentationChannel))]
        public AudioChannel PresentationChannel { get; set; }

        [DisplayInputFieldKey(nameof(PresentationChannel))]
        public string PresentationChannelKey { get; set; }

        [AppendSelection(typeof(StimulusTimingNoAdjustment), typeof(StimulustTimingPadded))]
        public IStimulusTimingAdjustment StimulusTimingAdjustment { get; set; }

        /// <summary>
        /// Gaps come only between pulses. With 225 ms on, 225 ms off and 3 cycles this gives 225*3
        /// + 225*2 = 1125 ms, and with 1 cycle it gives 225 ms.
        /// </summary>
        private double GetStimulusDuration(int cycleCount)
        {
            return PulsePresentTimeMS * cycleCount + PulseMuteTimeMS * (cycleCount - 1);
        }

        public double DurationMS
        {
            get
            {
                // Each read asks CycleCount, StimulusTimingAdjustment and the padding durations
                // again instead of reusing values from PlayStimulusAsync.
                int cycleCount = CycleCount.GetCycleCount();
                double stimulusDuration = GetStimulusDuration(cycleCount);
                // The pulse-train length is passed in so a padded adjustment can stretch the total
                // toward its desired duration.
                var (leadingPadding, trailingPadding) = StimulusTimingAdjustment.GetPadding(stimulusDuration);
                return leadingPadding + trailingPadding + stimulusDuration;
            }
        }
        public double PresentationLevel => StimulusLevel.GetStimulusLevel();

        public async Task PlayStimulusAsync(PodAwareClipPlayer clipPlayer, GeneralPartLog logFile)
        {
            int cycleCount = CycleCount.GetCycleCount();
            (double leadingPadding, double trailingPadding) = StimulusTimingAdjustment.GetPadding(GetStimulusDuration(cycleCount));

            if (leadingPadding > 0)
            {
                // Task.Delay takes whole milliseconds, so the padding is rounded; Math.Round
                // defaults to round-half-to-even, so 12.5 becomes 12 and 12.6 becomes 13.
                await Task.Delay((int)Math.Round(leadingPadding));
            }

            // The level is given in HL and converted to SPL for the tone's frequency using the
            // BSKA calibration table.
            // The frequency is read once, so a roving one is the same for the level, the tone and
            // the log.
            double frequency = Frequency.GetFrequency();
            // The level is read once and used for both the SPL conversion and the log.
            double stimulusLevelHL = StimulusLevel.GetStimulusLevel();
            var calibration = AudiometricCalibration.Source.BSKA;
            double stimulusLevelSPL = AudiometricCalibration.GetLevelSPL(calibration, frequency, stimulusLevelHL);
            var presentation = new OscillatorPresentation.Builder(frequency)
                                        .Pulse(PulsePresentTimeMS, PulseMuteTimeMS, cycleCount)
                                        .LevelSPL(PresentationChannel, stimulusLevelSPL)
                                        .Build();

            // The log entry is written only after playback has been awaited, so its timestamp
            // falls after the tone.
            await clipPlayer.PlayOscillatorStimulusAsync(presentation);

            // When logFile is null the ?. operator skips logging, and playback and padding still
            // run.
            logFile?.LogJsonObject(new JsonObject
            {
                { "Type", "Stimuli" },
                { "Timestamp", Epoch.Time },
                { "Frequency", frequency },
                { "CycleCount", cycleCount},
                { "PulsePresentTimeMS", PulsePresentTimeMS },
                { "PulseMuteTimeMS", PulseMuteTimeMS },
                { "StimulusLevelHL", stimulusLevelHL },
                { "StimulusLevelSPL", stimulusLevelSPL },
                { "PresentationChannel", PresentationChannel.ToString() }
            });

            if (trailingPadding > 0)
            {
                await Task.Delay((int)Math.Round(trailingPadding));
            }
        }
    }
}
