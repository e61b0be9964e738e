// Replaces BGC.Audio.Audiometry.RETSPLManager: reference equivalent threshold SPL tables of the supported earphones.
using System;
using System.Collections.Generic;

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

        public double GetValue(double frequency)
        {
            IList<double> freqs = values.Keys;
            if (frequency <= freqs[0])
            {
                return values.Values[0];
            }

            for (int i = 1; i < freqs.Count; i++)
            {
                if (frequency <= freqs[i])
                {
                    double t = Math.Log(frequency / freqs[i - 1]) / Math.Log(freqs[i] / freqs[i - 1]);
                    return values.Values[i - 1] + t * (values.Values[i] - values.Values[i - 1]);
                }
            }

            return values.Values[freqs.Count - 1];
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
