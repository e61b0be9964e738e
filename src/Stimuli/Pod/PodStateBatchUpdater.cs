/*
 * Collects pod key and int value pairs in order, for PodManager's Set and Prepare extension
 * methods, which add a pair only when the stream's current state differs. Send here just empties
 * the collected list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stimuli.Pod
{
    public class PodStateBatchUpdater
    {
        private readonly ISerialPodStream podStream;
        private readonly List<(PodKey key, int value)> statesList = new();

        public PodStateBatchUpdater(ISerialPodStream podStream)
        {
            this.podStream = podStream;
        }

        public void Add(PodKey key, int value)
        {
            // Don't Mute!
            if (key == PodKey.RightMute || key == PodKey.LeftMute)
            {
                // Mute keys throw when queued. Since Add is the only way into the list, a batch
                // never holds a mute change.
                throw new ArgumentException("Cannot mute or unmute during a batch update.");
            }

            statesList.Add((key, value));
        }

        public void Add(PodKey key, bool value)
        {
            // True becomes 1 and false 0, so flags share the same int list as every other value.
            Add(key, value ? 1 : 0);
        }

        public void Add(PodKey key, PodAudioSource source)
        {
            Add(key, (int)source);
        }

        /// <summary>
        /// Discards the batched changes, as sending to the pod is not supported on this platform.
        /// </summary>
        public Task Send(bool noMuting = false)
        {
            statesList.Clear();
            return Task.CompletedTask;
        }
    }
}
