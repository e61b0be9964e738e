// Replaces BGC.Audio.Audiometry.ValidationResults: levels measured when presenting calibrated stimuli, kept as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LightJson;

namespace BGC.Audio.Audiometry
{
    public class ValidationResults
    {
        public DateTime Date { get; set; }
        public ValidationFrequencyCollection Oscillator { get; } = new ValidationFrequencyCollection();
        public ValidationFrequencyCollection PureTone { get; } = new ValidationFrequencyCollection();
        public ValidationFrequencyCollection Narrowband { get; } = new ValidationFrequencyCollection();
        public ValidationFrequencyCollection.ValidationLevelCollection Broadband { get; } = new ValidationFrequencyCollection.ValidationLevelCollection();

        internal JsonObject Serialize() => new JsonObject
        {
            ["Date"] = Date.ToString("o", CultureInfo.InvariantCulture),
            ["Oscillator"] = Oscillator.Serialize(),
            ["PureTone"] = PureTone.Serialize(),
            ["Narrowband"] = Narrowband.Serialize(),
            ["Broadband"] = Broadband.Serialize()
        };

        internal static ValidationResults Deserialize(JsonValue data)
        {
            ValidationResults results = new ValidationResults
            {
                Date = DateTime.Parse(data["Date"].AsString, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            };
            results.Oscillator.Deserialize(data["Oscillator"]);
            results.PureTone.Deserialize(data["PureTone"]);
            results.Narrowband.Deserialize(data["Narrowband"]);
            results.Broadband.Deserialize(data["Broadband"]);
            return results;
        }
    }

    public class ValidationFrequencyCollection
    {
        public List<FrequencyValidationPoint> Points { get; } = new List<FrequencyValidationPoint>();

        public class FrequencyValidationPoint
        {
            public double Frequency { get; set; }
            public ValidationLevelCollection Levels { get; } = new ValidationLevelCollection();
        }

        public class ValidationLevelCollection
        {
            public List<ValidationPoint> Points { get; } = new List<ValidationPoint>();

            /// <summary>
            /// A side not measured holds NaN.
            /// </summary>
            public class ValidationPoint
            {
                public double AttemptedLevelSPL { get; set; }
                public double LeftLevelSPL { get; set; } = double.NaN;
                public double RightLevelSPL { get; set; } = double.NaN;
            }

            internal void Add(double attemptedLevelSPL, AudioChannel channel, double measuredLevelSPL)
            {
                ValidationPoint point = Points.FirstOrDefault(p => p.AttemptedLevelSPL == attemptedLevelSPL);
                if (point == null)
                {
                    point = new ValidationPoint { AttemptedLevelSPL = attemptedLevelSPL };
                    Points.Add(point);
                }

                if (channel == AudioChannel.Right)
                {
                    point.RightLevelSPL = measuredLevelSPL;
                }
                else
                {
                    point.LeftLevelSPL = measuredLevelSPL;
                }
            }

            internal JsonArray Serialize() => new JsonArray(Points.Select(p =>
                (JsonValue)new JsonArray(p.AttemptedLevelSPL, ToJson(p.LeftLevelSPL), ToJson(p.RightLevelSPL))));

            internal void Deserialize(JsonValue data)
            {
                if (!data.IsJsonArray)
                {
                    return;
                }
                foreach (JsonValue p in data.AsJsonArray)
                {
                    Points.Add(new ValidationPoint
                    {
                        AttemptedLevelSPL = p[0].AsNumber,
                        LeftLevelSPL = p[1].IsNull ? double.NaN : p[1].AsNumber,
                        RightLevelSPL = p[2].IsNull ? double.NaN : p[2].AsNumber
                    });
                }
            }

            private static JsonValue ToJson(double level) => double.IsNaN(level) ? JsonValue.Null : level;
        }

        internal void Add(double frequency, double attemptedLevelSPL, AudioChannel channel, double measuredLevelSPL)
        {
            FrequencyValidationPoint point = Points.FirstOrDefault(p => p.Frequency == frequency);
            if (point == null)
            {
                point = new FrequencyValidationPoint { Frequency = frequency };
                Points.Add(point);
            }
            point.Levels.Add(attemptedLevelSPL, channel, measuredLevelSPL);
        }

        internal JsonArray Serialize() => new JsonArray(Points.Select(p =>
            (JsonValue)new JsonObject { ["Frequency"] = p.Frequency, ["Levels"] = p.Levels.Serialize() }));

        internal void Deserialize(JsonValue data)
        {
            if (!data.IsJsonArray)
            {
                return;
            }
            foreach (JsonValue p in data.AsJsonArray)
            {
                FrequencyValidationPoint point = new FrequencyValidationPoint { Frequency = p["Frequency"].AsNumber };
                point.Levels.Deserialize(p["Levels"]);
                Points.Add(point);
            }
        }
    }
}
