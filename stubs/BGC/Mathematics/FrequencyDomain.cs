// Replaces BGC.Mathematics.FrequencyDomain: frequencies of FFT bins.
namespace BGC.Mathematics
{
    public static class FrequencyDomain
    {
        /// <summary>Frequency in Hz of bin sample of a complex FFT of sampleCount samples.</summary>
        public static double GetComplexSampleFrequency(int sampleCount, int sample, double samplingRate) =>
            sample * samplingRate / sampleCount;
    }
}
