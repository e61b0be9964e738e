/*
 * Draws a spectrogram of one rendered stimulus. Each selected channel is decomposed into 800
 * columns with a 1024-sample window. All values are shifted so the loudest point over every
 * channel is 0 dB. FillSpectrogram then paints each channel into its own panel of a white texture.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Visualization.Spectrograms;
using UnityEngine;

public partial class StimulusCollectionRenderer
{
    const int SpectrogramColumns = 800;
    const int SpectrogramRows = 400;
    const int SpectrogramWindow = 1024;
    const int SpectrogramGap = 10;

    /// <summary>
    /// Time across, frequency (freqLB to freqUB) up; levels in dB below the loudest point, coloured
    /// from minAmplitude to 0. For Both, left and right are drawn side by side.
    /// </summary>
    PlotData GetSpectrogram (double freqLB, double freqUB, bool linear, int index, AudioChannel channel,
        double minAmplitude) {
        // A sound that is not ready gets an empty graphic, not a partial plot.
        if (!SoundReady (index)) {
            Debug.LogError ("Sound wasn't ready");
            return GenerateEmptyGraphic ();
        }

        var decomps = new List<SpectralDecomp> ();
        for (int c = 0; c < 2; c++) {
            // The loop index doubles as the channel number, Left 0 and Right 1, so Both takes both
            // channels and Left or Right takes one.
            if (channel == AudioChannel.Both || (int)channel == c) {
                decomps.Add (new SpectralDecomp (stimuli[index].IsolateChannel (c).Cache ().Samples,
                    stimuli[index].SamplingRate, SpectrogramWindow, SpectrogramColumns));
            }
        }

        // One shared peak keeps both ears on the same scale. E.g. with channel peaks of 40 and 34,
        // the right panel's loudest point sits at -6.
        double peak = decomps.Max (d => d.spectralValues.Cast<double> ().Max ());
        foreach (var decomp in decomps) {
            for (int i = 0; i < decomp.spectralValues.GetLength (0); i++) {
                for (int j = 0; j < decomp.spectralValues.GetLength (1); j++) {
                    decomp.spectralValues[i, j] -= peak;
                }
            }
        }

        // For two panels this is 2 × (800 + 10) − 10 = 1610 pixels, without a trailing gap; a
        // single panel is 800.
        int width = decomps.Count * (SpectrogramColumns + SpectrogramGap) - SpectrogramGap;
        var tex = new Texture2D (width, SpectrogramRows) { wrapMode = TextureWrapMode.Clamp };
        for (int i = 0; i < width; i++) {
            for (int j = 0; j < SpectrogramRows; j++) {
                tex.SetPixel (i, j, Color.white);
            }
        }

        // Panel d starts at x = d × 810, so the right ear begins at 810.
        for (int d = 0; d < decomps.Count; d++) {
            FillSpectrogram (decomps[d], tex, linear, freqLB, freqUB, minAmplitude,
                d * (SpectrogramColumns + SpectrogramGap), SpectrogramRows);
        }

        // Without Apply, the SetPixel writes would not reach the texture that is drawn.
        tex.Apply ();

        return new SimplePlotData {
            plot = tex,
            xBounds = new Vector2 (0f, (float)stimuli[index].Duration ()),
            yBounds = new Vector2 ((float)freqLB, (float)freqUB)
        };
    }
}
