// Replaces BGC.Audio's clip player: plays an IBGCStream through the engine's audio out (OnAudioFilterRead).
using System;
using UnityEngine;

namespace BGC.Audio
{
    public class RALNOFENClipPlayer : MonoBehaviour
    {
        /// <summary>Raised on the main thread when playback runs out, or on Stop(true).</summary>
        public Action playbackEndedNotifier;

        private readonly object streamLock = new object();
        private IBGCStream stream;
        private float[] buffer = new float[0];
        private volatile bool playing;
        private volatile bool ended;

        public bool IsPlaying => playing;

        public void PlayStream(IBGCStream stream)
        {
            lock (streamLock)
            {
                this.stream = stream;
                ended = false;
                playing = true;
            }
        }

        public void Stop(bool invokeCallback = true)
        {
            lock (streamLock)
            {
                playing = false;
                ended = false;
            }

            if (invokeCallback) playbackEndedNotifier?.Invoke();
        }

        public void Clear()
        {
            Stop(false);
            lock (streamLock)
            {
                stream = null;
            }
        }

        protected virtual void Update()
        {
            if (ended)
            {
                ended = false;
                playbackEndedNotifier?.Invoke();
            }
        }

        /// <summary>Audio thread: fills data (channels interleaved) from the stream, silence when idle.</summary>
        protected virtual void OnAudioFilterRead(float[] data, int channels)
        {
            Array.Clear(data, 0, data.Length);
            lock (streamLock)
            {
                if (!playing || stream == null) return;

                int streamChannels = stream.Channels;
                int frames = data.Length / channels;
                if (buffer.Length < frames * streamChannels) buffer = new float[frames * streamChannels];
                int read = 0;
                int count;
                while (read < frames * streamChannels && (count = stream.Read(buffer, read, frames * streamChannels - read)) > 0)
                {
                    read += count;
                }

                for (int i = 0; i < read / streamChannels; i++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        data[i * channels + c] = buffer[i * streamChannels + Math.Min(c, streamChannels - 1)];
                    }
                }

                if (read < frames * streamChannels)
                {
                    playing = false;
                    ended = true;
                }
            }
        }
    }
}
