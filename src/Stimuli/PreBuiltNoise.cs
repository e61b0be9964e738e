using BGC.Audio;
using UnityEngine;

namespace Stimuli.PreBuiltNoise
{
    public static class PreBuiltNoise
    {
        private static RALNOFENClipPlayer continuousClipPlayer;

        /// <summary>
        /// The player for continuous background noise, made on first use and kept across scenes.
        /// </summary>
        public static RALNOFENClipPlayer ContinuousClipPlayer
        {
            get
            {
                if (continuousClipPlayer == null)
                {
                    GameObject gameObject = new GameObject("ContinuousClipPlayer");
                    Object.DontDestroyOnLoad(gameObject);
                    continuousClipPlayer = gameObject.AddComponent<RALNOFENClipPlayer>();
                }

                return continuousClipPlayer;
            }
        }
    }
}
