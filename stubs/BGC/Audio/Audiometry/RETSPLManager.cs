// Replaces BGC.Audio.Audiometry.RETSPLManager: reference equivalent threshold SPL tables of the supported earphones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BGC.Audio.Audiometry
{
    /// <summary>
    /// A named RETSPL table: the SPL of 0 dB HL at each frequency, interpolated over log frequency.
    /// </summary>
    public class RETSPL
    {
        public string Name { get; }
        private readonly SortedList<double, double> values;

        public RETSPL(string name, SortedList<double, double> values)
        {
            Name = name;
            this.values = values;
        }

        public double GetValue(double frequency) => Interpolate(values.Select(v => (v.Key, v.Value)).ToList(), frequency);

        /// <summary>
        /// Interpolates linearly over log frequency between points sorted by frequency, holding the
        /// end points; a NaN frequency reads the first point, no points give NaN.
        /// </summary>
        internal static double Interpolate(List<(double frequency, double value)> points, double frequency)
        {
            if (points.Count == 0)
            {
                return double.NaN;
            }

            if (double.IsNaN(frequency) || frequency <= points[0].frequency)
            {
                return points[0].value;
            }

            for (int i = 1; i < points.Count; i++)
            {
                if (frequency <= points[i].frequency)
                {
                    var (f0, v0) = points[i - 1];
                    var (f1, v1) = points[i];
                    double t = Math.Log(frequency / f0) / Math.Log(f1 / f0);
                    return v0 + t * (v1 - v0);
                }
            }

            return points[points.Count - 1].value;
        }
    }

    public static class RETSPLManager
    {
        /// <summary>
        /// DD450 circumaural earphone, ISO 389-1/389-5 values (dB SPL re 20 µPa).
        /// </summary>
        private static readonly RETSPL dd450 = new RETSPL("DD450", new SortedList<double, double>
        {
            [125] = 30.5, [250] = 18.0, [500] = 11.0, [750] = 6.0, [1000] = 5.5, [1500] = 5.5,
            [2000] = 4.5, [3000] = 2.5, [4000] = 9.5, [6000] = 17.0, [8000] = 17.5, [9000] = 18.5,
            [10000] = 22.0, [11200] = 23.0, [12500] = 27.5, [14000] = 35.0, [16000] = 56.0
        });

        /// <summary>
        /// Every earphone name resolves to the DD450 table, the only earphone supported.
        /// </summary>
        public static RETSPL GetRETSPL(string earphone) => dd450;
    }
}
