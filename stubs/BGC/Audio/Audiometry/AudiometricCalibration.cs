// Replaces BGC.Audio.Audiometry.AudiometricCalibration: calibration profiles, validation and mic offset kept in Calibration.json under the data path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

namespace BGC.Audio.Audiometry
{
    public static class AudiometricCalibration
    {
        public enum CalibrationSet
        {
            PT = 0,
            Tone = PT,
            NB,
            Narrowband = NB,
            BB,
            Broadband = BB,
            Machine = BB,
            MAX,
            Incalculable = MAX
        }

        /// <summary>
        /// Which calibration a level is computed from. BSKA is the built-in default; the others use
        /// the selected profile, falling back to the default when there is none.
        /// </summary>
        public enum Source
        {
            ActiveProfile,
            ThirdParty,
            MicCalibration,
            BSKA
        }

        /// <summary>
        /// SPL of a 0 dB FS RMS signal presented without attenuation when no profile says otherwise.
        /// </summary>
        public const double DefaultOutputLevel = 100.0;
        private const double DefaultErrorThreshold = 2.0;
        private const int DataVersion = 2;

        private static string loadedPath;
        private static int fileVersion;
        private static double errorThreshold;
        private static int selectedIndex;
        private static double micOffset;
        private static List<CalibrationProfile> profiles;
        private static ValidationResults validationResults;
        private static CalibrationProfile pendingCalibration;
        private static ValidationResults pendingValidation;

        private static string DataFilePath => Path.Combine(Application.persistentDataPath, "Calibration.json");

        /// <summary>
        /// Loads the file again whenever the data path changes.
        /// </summary>
        private static void Load()
        {
            if (loadedPath == DataFilePath)
            {
                return;
            }

            loadedPath = DataFilePath;
            profiles = new List<CalibrationProfile>();
            validationResults = null;
            pendingCalibration = null;
            pendingValidation = null;
            errorThreshold = DefaultErrorThreshold;
            selectedIndex = -1;
            micOffset = 0;
            fileVersion = DataVersion;

            if (!File.Exists(loadedPath))
            {
                return;
            }

            JsonObject data = JsonReader.ParseFile(loadedPath).AsJsonObject;
            fileVersion = data["Version"].IsNull ? 1 : data["Version"].AsInteger;
            errorThreshold = data["ErrorThreshold"].IsNull ? DefaultErrorThreshold : data["ErrorThreshold"].AsNumber;
            selectedIndex = data["Selected"].IsNull ? 0 : data["Selected"].AsInteger;
            micOffset = data["MicOffset"].AsNumber;
            if (data["Profiles"].IsJsonArray)
            {
                profiles.AddRange(data["Profiles"].AsJsonArray.Select(CalibrationProfile.Deserialize));
            }
            if (data["Validation"].IsJsonObject)
            {
                validationResults = ValidationResults.Deserialize(data["Validation"]);
            }
        }

        private static void Save()
        {
            fileVersion = DataVersion;
            JsonObject data = new JsonObject
            {
                ["Version"] = DataVersion,
                ["ErrorThreshold"] = errorThreshold,
                ["Selected"] = selectedIndex,
                ["MicOffset"] = micOffset,
                ["Profiles"] = new JsonArray(profiles.Select(p => (JsonValue)p.Serialize())),
                ["Validation"] = validationResults?.Serialize()
            };
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, data.ToString(true));
        }

        /// <summary>
        /// True while the stored data was written by an older calibration procedure; clearing it
        /// rewrites the file in the current format.
        /// </summary>
        internal static bool RecalibrationNeeded
        {
            get { Load(); return fileVersion < DataVersion; }
            set { Load(); if (!value) { Save(); } }
        }

        /// <summary>
        /// The calibration being measured and not yet finalized, or null.
        /// </summary>
        internal static CalibrationProfile PendingCalibration { get { Load(); return pendingCalibration; } }

        public static bool HasCalibrationProfile() => GetCustomCalibration() != null;

        public static CalibrationProfile GetCustomCalibration()
        {
            Load();
            return selectedIndex >= 0 && selectedIndex < profiles.Count ? profiles[selectedIndex] : null;
        }

        public static void SetCustomCalibration(int historicIndex)
        {
            Load();
            selectedIndex = historicIndex;
            Save();
        }

        /// <summary>
        /// Removes the selected profile; no profile is selected afterwards.
        /// </summary>
        internal static void DeleteCustomCalibration()
        {
            Load();
            if (GetCustomCalibration() != null)
            {
                profiles.RemoveAt(selectedIndex);
            }
            selectedIndex = -1;
            Save();
        }

        /// <summary>
        /// Historic profiles, newest first.
        /// </summary>
        public static int NumHistoricCalibrationProfiles() { Load(); return profiles.Count; }

        public static CalibrationProfile GetHistoricCalibrationProfile(int index) { Load(); return profiles[index]; }

        public static DateTime GetHistoricCalibrationDate(int index) => GetHistoricCalibrationProfile(index).Date;

        public static bool IsHistoricCalibrationComplete(int index) => GetHistoricCalibrationProfile(index).IsComplete;

        public static bool IsSelectedHistoricCalibrationProfile(int index) { Load(); return index == selectedIndex; }

        public static double GetCalibrationErrorThreshold() { Load(); return errorThreshold; }

        public static void SetCalibrationErrorThreshold(double threshold)
        {
            Load();
            errorThreshold = threshold;
            Save();
        }

        public static FilterBehavior GetCalibrationFilterBehavior() =>
            GetCustomCalibration()?.FilterBehavior ?? FilterBehavior.Compensate;

        public static void InitiateCalibration(RETSPL retspl, FilterBehavior filterBehavior)
        {
            Load();
            pendingCalibration = new CalibrationProfile
            {
                Date = DateTime.Now,
                FilterBehavior = filterBehavior,
                RETSPL = retspl.Name
            };
        }

        public static void PushCalibrationValue(double levelSPL, CalibrationSet calibrationSet, double frequency, AudioChannel channel, double attenuation)
        {
            pendingCalibration.GetSet(calibrationSet).Get(channel).Add(new CalibrationPoint(frequency, levelSPL, attenuation));
        }

        public static void PushOscillatorCalibrationValue(double levelSPL, double frequency, AudioChannel channel, double attenuation)
        {
            pendingCalibration.Oscillator.Get(channel).Add(new CalibrationPoint(frequency, levelSPL, attenuation));
        }

        /// <summary>
        /// Stores the pending calibration as the newest historic profile and selects it.
        /// </summary>
        public static void FinalizeCalibrationResults()
        {
            Load();
            profiles.Insert(0, pendingCalibration);
            selectedIndex = 0;
            pendingCalibration = null;
            Save();
        }

        public static void DropCalibrationResults(Source source)
        {
            Load();
            pendingCalibration = null;
        }

        public static void InitiateValidation(RETSPL retspl)
        {
            Load();
            pendingValidation = new ValidationResults { Date = DateTime.Now };
        }

        public static void PushValidationValue(double levelSPL, CalibrationSet calibrationSet, double frequency, AudioChannel channel, double attenuation, double measuredLevelSPL)
        {
            switch (calibrationSet)
            {
                case CalibrationSet.PT:
                    pendingValidation.PureTone.Add(frequency, levelSPL, channel, measuredLevelSPL);
                    break;
                case CalibrationSet.NB:
                    pendingValidation.Narrowband.Add(frequency, levelSPL, channel, measuredLevelSPL);
                    break;
                default:
                    pendingValidation.Broadband.Add(levelSPL, channel, measuredLevelSPL);
                    break;
            }
        }

        public static void PushOscillatorValidationValue(double levelSPL, double frequency, AudioChannel channel, double attenuation, double measuredLevelSPL)
        {
            pendingValidation.Oscillator.Add(frequency, levelSPL, channel, measuredLevelSPL);
        }

        public static ValidationResults FinalizeValidationResults()
        {
            Load();
            validationResults = pendingValidation;
            pendingValidation = null;
            Save();
            return validationResults;
        }

        public static void DropValidationResults()
        {
            Load();
            pendingValidation = null;
        }

        /// <summary>
        /// The latest finalized validation, or null.
        /// </summary>
        public static ValidationResults GetValidationResults() { Load(); return validationResults; }

        private static CalibrationProfile GetProfile(Source source) =>
            source == Source.BSKA ? null : GetCustomCalibration();

        /// <summary>
        /// SPL of a 0 dB FS RMS signal without attenuation for a set, channel and frequency.
        /// </summary>
        private static double GetOutputLevel(CalibrationProfile profile, CalibrationSetPoints set, AudioChannel channel, double frequency)
        {
            double level = profile == null ? double.NaN : set.GetOutputLevel(channel, frequency);
            return double.IsNaN(level) ? DefaultOutputLevel : level;
        }

        /// <summary>
        /// Attenuation that presents a 0 dB FS RMS signal at levelSPL. Negative when the level is
        /// beyond the output. calibrationLevel -1 uses the points of any level.
        /// </summary>
        public static double EstimateAttenuation(Source source, CalibrationSet calibrationSet, double frequency, double levelSPL, AudioChannel channel, int calibrationLevel = -1)
        {
            CalibrationProfile profile = GetProfile(source);
            return GetOutputLevel(profile, profile?.GetSet(calibrationSet), channel, frequency) - levelSPL;
        }

        public static double EstimateOscillatorAttenuation(Source source, double frequency, double levelSPL, AudioChannel channel, int calibrationLevel = -1)
        {
            CalibrationProfile profile = GetProfile(source);
            return GetOutputLevel(profile, profile?.Oscillator, channel, frequency) - levelSPL;
        }

        /// <summary>
        /// Converts a hearing level to SPL with the RETSPL of the source's earphone.
        /// </summary>
        public static double GetLevelSPL(Source source, double frequency, double levelHL) =>
            levelHL + RETSPLManager.GetRETSPL(GetProfile(source)?.RETSPL ?? "DD450").GetValue(frequency);

        /// <summary>
        /// Stores the offset that turns the measured spectral power into the reference level.
        /// </summary>
        public static void SubmitMicCalibrationOffset(double measuredPower, double levelSPL)
        {
            Load();
            micOffset = levelSPL - measuredPower;
            Save();
        }

        /// <summary>
        /// Adds the microphone offset to every bin of a power spectral density in dB.
        /// </summary>
        public static void CorrectPSD(double[] psd)
        {
            Load();
            for (int i = 0; i < psd.Length; i++)
            {
                psd[i] += micOffset;
            }
        }
    }
}
