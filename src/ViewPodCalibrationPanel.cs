/*
 * Shows calibration quality as text. Three IViewPodCalibration views turn a single profile, a pair
 * of profiles or a validation into one error per stimulus family and frequency, each taking the
 * larger of the two ears. ViewPodCalibrationUtility.Largest ignores NaN, so one missing point does
 * not hide the rest. Each public View method passes a view or null to Show, which fills the title
 * and body and marks errors at or over the stored threshold. Initialize must run before Back is
 * clicked, because the back listener uses the menu manager it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BGC.Audio;
using BGC.Audio.Audiometry;
using BGC.UI.Panels;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;

namespace Pod
{
    /// <summary>
    /// Show walks these values in declaration order, so the body lists families in this order with
    /// BroadBand last.
    /// </summary>
    public enum FrequencySource
    {
        PureTone,
        NarrowBand,
        Oscillator,
        BroadBand
    }

    /// <summary>
    /// The errors of a calibration, a comparison or a validation, per stimulus family and
    /// frequency. Broadband has no frequency list and is read at 0. NaN marks a point without data.
    /// </summary>
    public interface IViewPodCalibration
    {
        IEnumerable<double> GetFrequencies(FrequencySource source);
        double GetLargestError(FrequencySource source, double frequency);
    }

    /// <summary>
    /// A profile's error: how far each point's attenuation moved from the nominal pod's, which is
    /// the level error measured at the reference setting; the larger of the two ears.
    /// </summary>
    public class ViewPodSingleCalibration : IViewPodCalibration
    {
        private readonly CalibrationProfile calibration;

        public ViewPodSingleCalibration(CalibrationProfile calibration)
        {
            this.calibration = calibration;
        }

        public IEnumerable<double> GetFrequencies(FrequencySource source) => ViewPodCalibrationUtility.GetFrequencies(calibration, source);

        /// <summary>
        /// The reference is the nominal attenuation for the rounded frequency, e.g. 1000.4 Hz looks
        /// up 1000. Points are still matched on the exact frequency passed in.
        /// </summary>
        public double GetLargestError(FrequencySource source, double frequency)
        {
            PodReferenceCalibration.AttenuatorSetting reference;
            switch (source)
            {
                case FrequencySource.PureTone:
                    reference = PodReferenceCalibration.GetPureToneAttenuatorSettingForRefLevel((int)Math.Round(frequency));
                    break;
                case FrequencySource.NarrowBand:
                    reference = PodReferenceCalibration.GetNarrowbandAttenuatorSettingForRefLevel((int)Math.Round(frequency));
                    break;
                case FrequencySource.Oscillator:
                    reference = PodReferenceCalibration.GetOscillatorAttenuatorSettingForRefLevel((int)Math.Round(frequency));
                    break;
                default:
                    reference = PodReferenceCalibration.GetBroadbandAttenuatorSettingForRefLevel();
                    break;
            }

            CalibrationSetPoints set = ViewPodCalibrationUtility.GetSet(calibration, source);
            // BroadBand points match at any frequency, so the 0 that Show passes collects them
            // all. E.g. attenuations 31 and 29.5 against a reference of 30 give 1.5.
            return ViewPodCalibrationUtility.Largest(set.Left.Concat(set.Right)
                .Where(p => source == FrequencySource.BroadBand || p.Frequency == frequency)
                .Select(p => Math.Abs(p.Attenuation - reference.attenuation)));
        }
    }

    /// <summary>
    /// The difference between two profiles' outputs at calibrationA's frequencies; the larger of
    /// the two ears.
    /// </summary>
    public class ViewPodCompareCalibration : IViewPodCalibration
    {
        private readonly CalibrationProfile calibrationA;
        private readonly CalibrationProfile calibrationB;

        public ViewPodCompareCalibration(CalibrationProfile calibrationA, CalibrationProfile calibrationB)
        {
            this.calibrationA = calibrationA;
            this.calibrationB = calibrationB;
        }

        /// <summary>
        /// Only calibrationA's frequencies are listed.
        /// </summary>
        public IEnumerable<double> GetFrequencies(FrequencySource source) => ViewPodCalibrationUtility.GetFrequencies(calibrationA, source);

        public double GetLargestError(FrequencySource source, double frequency)
        {
            CalibrationSetPoints a = ViewPodCalibrationUtility.GetSet(calibrationA, source);
            CalibrationSetPoints b = ViewPodCalibrationUtility.GetSet(calibrationB, source);
            // One difference per ear at the same frequency. E.g. left 101.2 against 100.0 and
            // right 99.5 against 100.0 give 1.2; an ear whose difference is NaN is skipped.
            return ViewPodCalibrationUtility.Largest(new[] { AudioChannel.Left, AudioChannel.Right }
                .Select(channel => Math.Abs(a.GetOutputLevel(channel, frequency) - b.GetOutputLevel(channel, frequency))));
        }
    }

    /// <summary>
    /// A validation's error: attempted level against the measured one, the largest over levels and
    /// ears.
    /// </summary>
    public class ViewPodValidation : IViewPodCalibration
    {
        private readonly ValidationResults validationResults;

        public ViewPodValidation(ValidationResults validationResults)
        {
            this.validationResults = validationResults;
        }

        /// <summary>
        /// BroadBand falls to the default branch but never reaches it in practice: GetLargestError
        /// reads Broadband on its own, and Show never asks for BroadBand frequencies.
        /// </summary>
        private ValidationFrequencyCollection GetCollection(FrequencySource source)
        {
            switch (source)
            {
                case FrequencySource.PureTone: return validationResults.PureTone;
                case FrequencySource.NarrowBand: return validationResults.Narrowband;
                default: return validationResults.Oscillator;
            }
        }

        /// <summary>
        /// Sorted ascending without removing repeats, so each point entry gives its own line.
        /// </summary>
        public IEnumerable<double> GetFrequencies(FrequencySource source) =>
            GetCollection(source).Points.Select(p => p.Frequency).OrderBy(f => f);

        public double GetLargestError(FrequencySource source, double frequency)
        {
            // Broadband keeps its levels directly, while the other families nest levels under each
            // frequency point. Both ears are compared for every level, e.g. attempted 60 with left
            // 61.3 and right 59.6 gives 1.3.
            var levels = source == FrequencySource.BroadBand
                ? validationResults.Broadband.Points
                : GetCollection(source).Points.Where(p => p.Frequency == frequency).SelectMany(p => p.Levels.Points);
            return ViewPodCalibrationUtility.Largest(levels.SelectMany(l => new[]
            {
                Math.Abs(l.AttemptedLevelSPL - l.LeftLevelSPL),
                Math.Abs(l.AttemptedLevelSPL - l.RightLevelSPL)
            }));
        }
    }

    internal static class ViewPodCalibrationUtility
    {
        public static CalibrationSetPoints GetSet(CalibrationProfile calibration, FrequencySource source)
        {
            switch (source)
            {
                case FrequencySource.PureTone: return calibration.PureTone;
                case FrequencySource.NarrowBand: return calibration.Narrowband;
                case FrequencySource.Oscillator: return calibration.Oscillator;
                default: return calibration.Broadband;
            }
        }

        public static IEnumerable<double> GetFrequencies(CalibrationProfile calibration, FrequencySource source)
        {
            CalibrationSetPoints set = GetSet(calibration, source);
            // Both ears' frequencies are merged, deduplicated and sorted, so a frequency measured
            // in one ear only is still listed.
            return set.Left.Concat(set.Right).Select(p => p.Frequency).Distinct().OrderBy(f => f);
        }

        /// <summary>
        /// The largest value that is not NaN, NaN when there is none.
        /// </summary>
        public static double Largest(IEnumerable<double> errors)
        {
            // E.g. {NaN, 0.8, 1.4} gives 1.4. An empty or all-NaN input gives NaN, which Show
            // never marks as FAIL because any comparison with NaN is false.
            double[] values = errors.Where(e => !double.IsNaN(e)).ToArray();
            return values.Length == 0 ? double.NaN : values.Max();
        }
    }

    /// <summary>
    /// Lists the errors of a calibration, comparison or validation, with the points at or over
    /// the error threshold marked; Back returns to the calibration page.
    /// </summary>
    public class ViewPodCalibrationPanel : ModePanel
    {
        [SerializeField] private Text titleText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Button backButton;

        private MenuManager menuManager;

        private void Awake()
        {
            // menuManager is read only when Back is clicked, so Initialize may follow Awake but
            // must come before the first click.
            backButton.onClick.AddListener(() => menuManager.PopWindowState());
        }

        public void Initialize(MenuManager menuManager)
        {
            this.menuManager = menuManager;
        }

        public void ViewSingleCalibration(CalibrationProfile calibration)
        {
            // A null profile shows "No data"; otherwise the subtitle is the profile's date.
            Show("Calibration", calibration == null ? null : new ViewPodSingleCalibration(calibration), calibration?.Date.ToString());
        }

        public void ViewCompareCalibration(CalibrationProfile calibrationA, CalibrationProfile calibrationB)
        {
            // A comparison needs both profiles; if either is null, "No data" is shown.
            bool both = calibrationA != null && calibrationB != null;
            Show("Calibration Comparison", both ? new ViewPodCompareCalibration(calibrationA, calibrationB) : null,
                both ? $"{calibrationA.Date} vs {calibrationB.Date}" : null);
        }

        public void ViewValidation(ValidationResults validationResults)
        {
            Show("Validation", validationResults == null ? null : new ViewPodValidation(validationResults), validationResults?.Date.ToString());
        }

        private void Show(string title, IViewPodCalibration view, string subtitle)
        {
            titleText.text = title;
            if (view == null)
            {
                bodyText.text = "No data";
                return;
            }

            // The threshold is read on every Show, so a changed threshold applies the next time a
            // view opens.
            double threshold = AudiometricCalibration.GetCalibrationErrorThreshold();
            StringBuilder body = new StringBuilder($"{subtitle}\nError threshold: {threshold:0.##} dB\n");
            foreach (FrequencySource source in Enum.GetValues(typeof(FrequencySource)))
            {
                // BroadBand is read once at frequency 0, which the single and validation views
                // ignore for that family.
                IEnumerable<double> frequencies = source == FrequencySource.BroadBand ? new[] { 0.0 } : view.GetFrequencies(source);
                foreach (double frequency in frequencies)
                {
                    double error = view.GetLargestError(source, frequency);
                    string name = source == FrequencySource.BroadBand ? "Broadband" : $"{source} {frequency} Hz";
                    // The comparison uses >=, so an error equal to the threshold fails, e.g.
                    // threshold 2 and error 2.0 prints FAIL.
                    string mark = error >= threshold ? "  FAIL" : "";
                    // "0.##" keeps at most two decimals, e.g. 1.234 prints as 1.23 and 2 as 2.
                    body.AppendLine($"{name}: {error:0.##} dB{mark}");
                }
            }
            bodyText.text = body.ToString();
        }
    }
}
