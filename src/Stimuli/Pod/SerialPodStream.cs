/*
 * Fills the ISerialPodStream contract with members that throw NotSupportedException on any read or
 * update, so no pod state is held here. In the shown PodManager, podStream starts null and
 * Initialize returns without setting it. Initialized therefore stays false, and the guarded Set
 * and Prepare helpers return before reading these properties. PodManager.GetValue returns 0 for
 * the same reason.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BGC.Extensions;

namespace Stimuli.Pod
{
    /// <summary>
    /// Serial pod stream for platforms without pod support. Every member throws <see cref="NotSupportedException"/>.
    /// </summary>
    public class SerialPodStream : ISerialPodStream
    {
        #region Properties for the states of podkeys

        public int FirmwareVersion => throw new NotSupportedException();
        public bool RightMute => throw new NotSupportedException();
        public bool LeftMute => throw new NotSupportedException();
        public bool RightPulsing => throw new NotSupportedException();
        public bool LeftPulsing => throw new NotSupportedException();
        public PodAudioSource RightSource => throw new NotSupportedException();
        public PodAudioSource LeftSource => throw new NotSupportedException();
        /// <summary>
        /// PodManager writes attenuation as tenths of a dB clamped to 0..1599. For example, 12.34
        /// dB becomes 123.4, which rounds to 123, and NaN is sent as 1599.
        /// </summary>
        public int RightAttenuation => throw new NotSupportedException();
        public int LeftAttenuation => throw new NotSupportedException();
        public int RightFilterType => throw new NotSupportedException();
        public int LeftFilterType => throw new NotSupportedException();
        public int RightPreampGain => throw new NotSupportedException();
        public int LeftPreampGain => throw new NotSupportedException();
        public int RightFilterFreq => throw new NotSupportedException();
        public int LeftFilterFreq => throw new NotSupportedException();
        public int SineFreq => throw new NotSupportedException();
        public bool MicSelectEna => throw new NotSupportedException();
        public int MemoryStoreIndex => throw new NotSupportedException();
        public int MemoryStoreValue => throw new NotSupportedException();
        public bool MemoryAutoIndex => throw new NotSupportedException();
        public int SetSync => throw new NotSupportedException();
        /// <summary>
        /// PodManager writes pulse times in tens of milliseconds clamped to 20..1000. So 250 ms
        /// becomes 25, and 100 ms gives 10, which is raised to 20.
        /// </summary>
        public int PulsePresentTime => throw new NotSupportedException();
        public int PulseMuteTime => throw new NotSupportedException();
        public int LowerAttenuationLimit => throw new NotSupportedException();
        public int UpperAttenuationLimit => throw new NotSupportedException();
        public int SineFreqCal => throw new NotSupportedException();
        public int RightFreqCal => throw new NotSupportedException();
        public int LeftFreqCal => throw new NotSupportedException();
        public int RightVUMeter => throw new NotSupportedException();
        public int LeftVUMeter => throw new NotSupportedException();
        public int DialCount => throw new NotSupportedException();
        public int KeysRead => throw new NotSupportedException();
        public int DialReset => throw new NotSupportedException();

        /// <summary>
        /// SetPreAmpGain, SetGain and SetGainToMinimum read the preamp gains through this method,
        /// not through the LeftPreampGain and RightPreampGain properties.
        /// </summary>
        public int GetValue(PodKey key)
        {
            throw new NotSupportedException();
        }

        #endregion

        public Task UpdateStateAsync(PodKey key, int value, bool showOutput)
        {
            throw new NotSupportedException();
        }

        public Task UpdateStateAsync(PodKey key, bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The tuple shape matches the list that PodStateBatchUpdater collects.
        /// </summary>
        public Task UpdateStatesAsync(IEnumerable<(PodKey key, int value)> keyValues, bool showOutput)
        {
            throw new NotSupportedException();
        }
    }
}
