// Replaces BGC.Audio.Audiometry.CalibrationProfile and FilterBehavior: one calibration's measured points, kept as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LightJson;

namespace BGC.Audio.Audiometry
{
    public enum FilterBehavior
    {
        Compensate,
        NoCompensate,
        NarrowbandOnly
    }

    /// <summary>
    /// A calibration point: presenting a 0 dB FS RMS signal with Attenuation gave LevelSPL, so the
    /// output without attenuation is LevelSPL + Attenuation.
    /// </summary>
    public readonly record struct CalibrationPoint(double Frequency, double LevelSPL, double Attenuation)
    {
        public double OutputLevel => LevelSPL + Attenuation;
    }

    public class CalibrationSetPoints
    {
        public List<CalibrationPoint> Left { get; } = new List<CalibrationPoint>();
        public List<CalibrationPoint> Right { get; } = new List<CalibrationPoint>();

        public List<CalibrationPoint> Get(AudioChannel channel) => channel == AudioChannel.Right ? Right : Left;

        /// <summary>
        /// Output level of a 0 dB FS RMS signal at frequency, interpolated linearly over log
        /// frequency and held at the end points; NaN without points.
        /// </summary>
        public double GetOutputLevel(AudioChannel channel, double frequency) =>
            RETSPL.Interpolate(Get(channel).OrderBy(p => p.Frequency).Select(p => (p.Frequency, p.OutputLevel)).ToList(), frequency);

        internal JsonObject Serialize() => new JsonObject
        {
            ["Left"] = SerializePoints(Left),
            ["Right"] = SerializePoints(Right)
        };

        internal void Deserialize(JsonValue data)
        {
            if (!data.IsJsonObject)
            {
                return;
            }
            DeserializePoints(data["Left"], Left);
            DeserializePoints(data["Right"], Right);
        }

        private static JsonArray SerializePoints(List<CalibrationPoint> points) =>
            new JsonArray(points.Select(p => (JsonValue)new JsonArray(p.Frequency, p.LevelSPL, p.Attenuation)));

        private static void DeserializePoints(JsonValue data, List<CalibrationPoint> points)
        {
            if (data.IsJsonArray)
            {
                foreach (JsonValue p in data.AsJsonArray)
                {
                    points.Add(new CalibrationPoint(p[0].AsNumber, p[1].AsNumber, p[2].AsNumber));
                }
            }
        }
    }

    public class CalibrationProfile
    {
        public DateTime Date { get; set; }
        public FilterBehavior FilterBehavior { get; set; }
        public string RETSPL { get; set; }

        public CalibrationSetPoints PureTone { get; } = new CalibrationSetPoints();
        public CalibrationSetPoints Narrowband { get; } = new CalibrationSetPoints();
        public CalibrationSetPoints Broadband { get; } = new CalibrationSetPoints();
        public CalibrationSetPoints Oscillator { get; } = new CalibrationSetPoints();

        private IEnumerable<CalibrationSetPoints> Sets => new[] { PureTone, Narrowband, Broadband, Oscillator };

        /// <summary>
        /// Complete when both ears were measured alike and broadband has a point.
        /// </summary>
        public bool IsComplete =>
            Broadband.Left.Count > 0 && Sets.All(s => s.Left.Count == s.Right.Count);

        public CalibrationSetPoints GetSet(AudiometricCalibration.CalibrationSet set)
        {
            switch (set)
            {
                case AudiometricCalibration.CalibrationSet.PT: return PureTone;
                case AudiometricCalibration.CalibrationSet.NB: return Narrowband;
                default: return Broadband;
            }
        }

        internal JsonObject Serialize() => new JsonObject
        {
            ["Date"] = Date.ToString("o", CultureInfo.InvariantCulture),
            ["FilterBehavior"] = FilterBehavior.ToString(),
            ["RETSPL"] = RETSPL,
            ["PureTone"] = PureTone.Serialize(),
            ["Narrowband"] = Narrowband.Serialize(),
            ["Broadband"] = Broadband.Serialize(),
            ["Oscillator"] = Oscillator.Serialize()
        };

        internal static CalibrationProfile Deserialize(JsonValue data)
        {
            CalibrationProfile profile = new CalibrationProfile
            {
                Date = DateTime.Parse(data["Date"].AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                FilterBehavior = Enum.Parse<FilterBehavior>(data["FilterBehavior"].AsString ?? nameof(FilterBehavior.Compensate)),
                RETSPL = data["RETSPL"].AsString ?? "DD450"
            };
            profile.PureTone.Deserialize(data["PureTone"]);
            profile.Narrowband.Deserialize(data["Narrowband"]);
            profile.Broadband.Deserialize(data["Broadband"]);
            profile.Oscillator.Deserialize(data["Oscillator"]);
            return profile;
        }
    }
}
