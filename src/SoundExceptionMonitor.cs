using System;
using System.Linq;
using System.Threading.Tasks;
using BGC.Audio;
using BGC.Audio.Filters;

/// <summary>
/// What a stimulus build does when its samples exceed full scale (the "ClippingResponse" setting).
/// </summary>
public enum ClippingResponse
{
    ThrowError = 0,
    Rescale,
    Ignore
}

/// <summary>
/// Watches a renderer's parallel build and, once every slot is ready, turns the exceptions the
/// workers queued into its errorReport.
/// </summary>
public static class SoundExceptionMonitor
{
    public static void QueueSoundForMonitoring(StimulusCollectionRenderer renderer)
    {
        Task.Run(async () =>
        {
            while (!renderer.AllSoundsReady)
            {
                await Task.Delay(5);
            }

            Exception[] exceptions = renderer.cachedExceptions.ToArray();
            if (exceptions.Length == 0) return;

            foreach (Exception exception in exceptions)
            {
                UnityEngine.Debug.LogException(exception);
            }

            // The report is set before the queue is emptied, so pollers never see neither.
            renderer.errorReport = string.Join("\n", exceptions.Select(e => e.Message));
            renderer.cachedExceptions.Clear();
        });
    }

    /// <summary>
    /// Applies the cached clipping response when the stream's peak exceeds 1: an error, a rescale
    /// into [-1, 1], or nothing (with the safety limit on, the peaks are then hard-clipped).
    /// </summary>
    public static IBGCStream HandleClippingMonitor(this IBGCStream stream)
    {
        SimpleAudioClip clip = stream.Cache();
        float peak = clip.Samples.Length == 0 ? 0f : clip.Samples.Max(Math.Abs);
        if (peak <= 1f) return clip;

        switch (StimulusCollectionRenderer.cachedClippingResponse)
        {
            case ClippingResponse.ThrowError:
                throw new Exception($"Stimulus clipped: its peak is {20 * Math.Log10(peak):0.0} dB above full scale.");
            case ClippingResponse.Rescale:
                return clip.SlowRangeFitter();
            default:
                return StimulusCollectionRenderer.cachedSafetyLimit ? clip.HardClip() : clip;
        }
    }
}
