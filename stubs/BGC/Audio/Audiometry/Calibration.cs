// Replaces BGC.Audio.Calibration: the verification page's view of the calibration (tones, sources, limits).
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio.Audiometry;

namespace BGC.Audio
{
    public static class Calibration
    {
        public enum Tone
        {
            Hz250 = 0,
            Hz500,
            Hz1000,
            Hz2000,
            Hz4000,
            Hz8000,
            MAX
        }

        public enum Source
        {
            UsingDefaultProfile = 0,
            ActiveProfile,
            Results
        }

        /// <summary>
        /// Set when the stored calibration was made by an older procedure.
        /// </summary>
        public static bool RecalibrationNeeded
        {
            get => AudiometricCalibration.RecalibrationNeeded;
            set => AudiometricCalibration.RecalibrationNeeded = value;
        }

        /// <summary>
        /// 250 Hz doubled per step, e.g. Hz1000 gives 1000.
        /// </summary>
        public static double GetFrequency(Tone tone) => 250.0 * Math.Pow(2, (int)tone);

        public static string GetToneName(Tone tone) => $"{GetFrequency(tone)} Hz";

        public static string GetStimulusTypeName(AudiometricCalibration.CalibrationSet calibrationSet)
        {
            switch (calibrationSet)
            {
                case AudiometricCalibration.CalibrationSet.PT: return "Pure Tone";
                case AudiometricCalibration.CalibrationSet.NB: return "Narrowband";
                default: return "Broadband";
            }
        }

        /// <summary>
        /// Unsaved results come first, then the selected profile, else the default profile.
        /// </summary>
        public static Source GetSourceForVerificationPanel()
        {
            if (AudiometricCalibration.PendingCalibration != null)
            {
                return Source.Results;
            }
            return AudiometricCalibration.HasCalibrationProfile() ? Source.ActiveProfile : Source.UsingDefaultProfile;
        }

        /// <summary>
        /// The highest level every stimulus type reaches without clipping, and the same for pure
        /// tones: the lowest full-scale output over the calibrated points.
        /// </summary>
        public static (double limit, double pureToneLimit) GetLimitRecommendations(Source source)
        {
            CalibrationProfile profile = source == Source.Results ? AudiometricCalibration.PendingCalibration
                : source == Source.ActiveProfile ? AudiometricCalibration.GetCustomCalibration() : null;
            double pureToneLimit = GetLowestOutput(profile?.PureTone);
            double limit = Math.Min(pureToneLimit, Math.Min(GetLowestOutput(profile?.Narrowband), GetLowestOutput(profile?.Broadband)));
            return (limit, pureToneLimit);
        }

        private static double GetLowestOutput(CalibrationSetPoints set)
        {
            IEnumerable<CalibrationPoint> points = set == null ? Enumerable.Empty<CalibrationPoint>() : set.Left.Concat(set.Right);
            return points.Any() ? points.Min(p => p.OutputLevel) : AudiometricCalibration.DefaultOutputLevel;
        }

        public static void PushCalibrationResults() => AudiometricCalibration.FinalizeCalibrationResults();

        /// <summary>
        /// Results drops the unsaved results; ActiveProfile deletes the selected profile.
        /// </summary>
        public static void DropCalibrationResults(Source source)
        {
            if (source == Source.ActiveProfile)
            {
                AudiometricCalibration.DeleteCustomCalibration();
            }
            else
            {
                AudiometricCalibration.DropCalibrationResults(AudiometricCalibration.Source.ActiveProfile);
            }
        }
    }
}
