/*
 * Checks stimulus visualization at two levels. Through the battery, a Visualization stage shows
 * plots and a status line of axis ranges, saves a WAV file and continues. Directly on the
 * renderer, the tests check the PSD decomposition, clipping handling, plot bounds and spectrogram
 * colours. Stage and Sentences build the battery JSON, Png writes the current plot and reads back
 * its size, and ToneStimulus with Tone makes a known stereo sine whose level, frequency and
 * channel balance the assertions trace. One test changes static fields of
 * StimulusCollectionRenderer and restores them in finally, because other code reads those shared
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.Visualization;
using Stimuli;
using Stimuli.Transforms;
using UnityEngine;
using Xunit;

/// <summary>Stimulus visualization: the stage's screen, the renderer's plots and ranges, the PSD.</summary>
public class VisualizationTests
{
    private static string Stage(string name, string stimuli) => "{\"Type\":\"Visualization\",\"AssessmentInfo\":{\"Name\":\"" + name +
        "\",\"StimulusCollection\":{\"Stimuli\":[" + stimuli + "]}}}";

    private static string Sentences(string language) =>
        "{\"Type\":\"DichoticSentences\",\"SelectedLanguage\":{\"Type\":\"DichoticLanguageSelector\",\"SentenceLanguage\":\"" + language + "\"}}";

    /// <summary>Writes the plot with the player's png; returns the PNG's size from its header.</summary>
    private static (int, int) Png(App app, string name)
    {
        string file = Path.Combine(app.DataPath, name + ".png");
        app.Do($"png plotImage {file}");
        byte[] b = File.ReadAllBytes(file);
        // In the PNG standard the IHDR chunk holds the width at bytes 16 to 19 and the height at
        // bytes 20 to 23, both big-endian.
        return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
    }

    [Fact]
    public void VisualizationStagePlotsEachTypeAndChannelSavesTheStimulusAndContinues()
    {
        using App app = BatteryTests.Prepare("\"Main\"", ("Main", Stage("DSI English", Sentences("English")) + "," +
            Stage("Empty", "") + "," + Stage("DSI Spanish", Sentences("Spanish")) + ",{\"Type\":\"Visualization\"}," + BatteryTests.Instructions("After")));
        // English sentences only: 0.2 s each, padded by 1024 samples on both sides.
        DichoticTests.WriteSentences(app);
        app.Start();
        BatteryTests.Begin(app);
        // The status line gives the plot's x range in seconds and its y range in hertz.
        BatteryTests.Until(app, "statusText  Text \"DSI English: x 0 to 0.25, y 200 to 16000\"");

        // Each plot type and channel once (the detailed spectrogram differs from the simple one by its floor only).
        Assert.Equal((1610, 400), Png(app, "spectrogram-both"));
        app.Do("select channelDropdown 0");
        Assert.Equal((800, 400), Png(app, "spectrogram-left"));
        app.Do("select plotTypeDropdown 2");
        Assert.Contains("statusText  Text \"DSI English: x 0 to 0.25, y -0.", app.Screen());
        app.Do("select plotTypeDropdown 3");
        app.Do("select channelDropdown 1");
        Assert.Contains("statusText  Text \"DSI English: x 0 to 0.25, y -0.", app.Screen());
        app.Do("select plotTypeDropdown 4");
        app.Do("select channelDropdown 2");
        // The PSD plot is square, and its x range runs from 10 Hz to the Nyquist frequency of
        // 22050 Hz.
        Assert.Equal((800, 800), Png(app, "psd-both"));
        Assert.Contains("statusText  Text \"DSI English: x 10 to 22050, y -", app.Screen());

        app.Do("click saveButton");
        string wav = Directory.GetFiles(Path.Combine(app.DataPath, "Stimuli"), "DSI English_*.wav").Single();
        byte[] bytes = File.ReadAllBytes(wav);
        int data = bytes.AsSpan().IndexOf("data"u8);
        // WAV header fields at offsets 22, 24 and 34 hold the channel count, the sample rate and
        // the bits per sample.
        Assert.Equal((2, 44100, 16), (BitConverter.ToInt16(bytes, 22), BitConverter.ToInt32(bytes, 24), BitConverter.ToInt16(bytes, 34)));
        // The data chunk size follows the "data" tag. Each frame takes 4 bytes (2 channels × 16
        // bits), and there are 8820 frames (0.2 s × 44100) plus 1024 frames of padding on each
        // side.
        Assert.Equal(4 * (8820 + 2 * 1024), BitConverter.ToInt32(bytes, data + 4));

        // An empty collection gives the blank plot.
        app.Do("click continueButton");
        BatteryTests.Until(app, "statusText  Text \"Empty: no stimuli\"");
        Assert.Equal((10, 10), Png(app, "empty"));

        // Without the Spanish module the build fails: the error shows, nothing to save.
        app.Do("click continueButton");
        string failed = BatteryTests.Until(app, "statusText  Text \"Stimulus Error: ");
        // A failed build leaves nothing to save, so the save button is disabled.
        Assert.Contains("saveButton  Button \"Save\"  (disabled)", failed);
        // A stage without an assessment shows the error break.
        app.Do("click continueButton");
        BatteryTests.Until(app, "breakText  Text \"Missing Assessment: \"");
        app.Do("click skipButton");
        BatteryTests.Until(app, "titleText  Text \"After\"");
    }

    /// <summary>A stereo tone: 1 kHz, amplitude 0.5 on the left and 0.25 on the right, 0.5 s.</summary>
    private class ToneStimulus : StimulusBase
    {
        public override SoundBase ConstructSound() => new Sound(this);

        private class Sound : SoundBase
        {
            public Sound(StimulusBase stimulus) : base(stimulus) { }

            /// <summary>
            /// 22050 frames at 44100 Hz make 0.5 s of interleaved stereo.
            /// </summary>
            protected override IBGCStream BuildBuffer(bool target, int index) => new SimpleAudioClip(Tone(22050, 0.5f, 0.25f), 2);
        }
    }

    private static float[] Tone(int frames, float left, float right)
    {
        float[] samples = new float[2 * frames];
        for (int i = 0; i < frames; i++)
        {
            // One sample of a 1 kHz sine at the 44100 Hz rate, with even indices for the left
            // channel and odd for the right.
            float value = (float)Math.Sin(2 * Math.PI * 1000 * i / 44100.0);
            samples[2 * i] = left * value;
            samples[2 * i + 1] = right * value;
        }
        return samples;
    }

    [Fact]
    public void DecomposeAndShiftGivesEachChannelsPowerAndAUnitCurve()
    {
        var stream = new SimpleAudioClip(Tone(44100, 0.5f, 0f), 2);
        (double[] left, double leftPower) = PowerSpectralDensity.DecomposeAndShift(stream, 12, 0);
        (double[] silent, _) = PowerSpectralDensity.DecomposeAndShift(stream, 12, 1);

        // An FFT size of 2^12 = 4096 gives 2048 one-sided bins.
        Assert.Equal(2048, left.Length);
        // A sine of amplitude 0.5 has a mean power of 0.125, and 10·log10(0.125) ≈ -9.03 dB.
        Assert.Equal(-9.03, leftPower, 1);
        // Summing the curve in linear power gives 0 dB, so the curve is normalized to unit total
        // power.
        Assert.Equal(0, 10 * Math.Log10(left.Sum(p => Math.Pow(10, p / 10))), 3);
        int peak = Array.IndexOf(left, left.Max());
        // The loudest bin is converted back to hertz and must lie near the 1 kHz tone.
        Assert.InRange(BGC.Mathematics.FrequencyDomain.GetComplexSampleFrequency(4096, peak, 44100), 995, 1005);
        // Silence stays finite, so the PSD plot still finds its bounds.
        Assert.All(silent, p => Assert.True(double.IsFinite(p)));
    }

    [Fact]
    public void ClippedStimulusFollowsTheClippingResponse()
    {
        var loud = new SimpleAudioClip(new[] { 0.5f, -2f, 1.5f, 0f });
        try
        {
            // The peak of 2 is 20·log10(2) ≈ 6.0 dB above full scale, and ThrowError rejects it.
            Assert.Contains("6.0 dB above full scale", Assert.ThrowsAny<Exception>(() => loud.HandleClippingMonitor()).Message);
            StimulusCollectionRenderer.cachedClippingResponse = ClippingResponse.Rescale;
            // Rescale divides by the peak of 2.
            Assert.Equal(new[] { 0.25f, -1f, 0.75f, 0f }, loud.HandleClippingMonitor().Cache().Samples);
            StimulusCollectionRenderer.cachedClippingResponse = ClippingResponse.Ignore;
            // Ignore clamps the samples into [-1, 1].
            Assert.Equal(new[] { 0.5f, -1f, 1f, 0f }, loud.HandleClippingMonitor().Cache().Samples);
            StimulusCollectionRenderer.cachedSafetyLimit = false;
            // With the safety limit off, the samples pass through unchanged.
            Assert.Equal(loud.Samples, loud.HandleClippingMonitor().Cache().Samples);
        }
        finally
        {
            // These fields are static, so they are put back to their defaults for other tests.
            StimulusCollectionRenderer.cachedClippingResponse = ClippingResponse.ThrowError;
            StimulusCollectionRenderer.cachedSafetyLimit = true;
        }
    }

    [Fact]
    public void PsdBoundsAreMultiplesOfTwentyAroundTheCurves()
    {
        // A ramp from -87 dB to 3 dB, so the bounds must round outward to -100 and 20.
        double[] psd = Enumerable.Range(0, 2048).Select(i => -87.0 + 90.0 * i / 2047).ToArray();
        var data = (SimplePlotData)StimulusCollectionRenderer.DrawPSDPlot(800, false, 44100, psd, null);

        Assert.Equal(new Vector2(10, 22050), data.xBounds);
        Assert.Equal(new Vector2(-100, 20), data.yBounds);
        Assert.Equal(800, data.plot.width);
        // The 0 dB line lies 100/120 of the way up; away from the curve, the rest is white.
        Assert.Equal(Color.black, data.plot.GetPixel(5, 666));
        Assert.Equal(Color.white, data.plot.GetPixel(5, 700));
    }

    [Fact]
    public void PlotsSpanTheStimulusPerChannel()
    {
        var collection = new StimulusCollection { TransformCollection = new TransformCollection() };
        collection.Stimuli.Add(new ToneStimulus { ApplyToTargetInterval = true, TransformCollection = new TransformCollection() });
        StimulusCollectionRenderer renderer = collection.ConstructSound(1);
        renderer.BuildSet(new[] { true });
        // Sounds are built asynchronously, so this waits up to 500 × 10 ms = 5 s.
        for (int i = 0; i < 500 && !renderer.AllSoundsReady; i++)
        {
            Thread.Sleep(10);
        }
        Assert.Empty(renderer.cachedExceptions);

        var left = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.LinePlot, AudioChannel.Left);
        var right = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.LinePlot, AudioChannel.Right);
        var both = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.Envelope, AudioChannel.Both);
        var psd = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.PowerPlot, AudioChannel.Both);
        Texture2D spectrogram = renderer.GenerateGraphic(0, PlotType.SimpleSpectrogram, AudioChannel.Both).plot;

        // The x range is 22050 frames / 44100 Hz = 0.5 s.
        Assert.Equal(new Vector2(0, 0.5f), left.xBounds);
        Assert.Equal(0.5f, left.yBounds.y, 2);
        Assert.Equal(0.25f, right.yBounds.y, 2);
        Assert.Equal(0.5f, both.yBounds.y, 1);
        // The PSD is normalized, so its top bound is 0 dB and the bottom is a multiple of 20.
        Assert.Equal(0f, psd.yBounds.y);
        Assert.Equal(0f, psd.yBounds.x % 20);
        // 1 kHz lies at row 146 of 400 (200 Hz to 16 kHz, log). Levels run from 40 dB below the
        // louder channel's peak (blue) to it (dark red): left at its peak, right 6 dB lower.
        Color leftTone = spectrogram.GetPixel(400, 146), rightTone = spectrogram.GetPixel(810 + 400, 146);
        Assert.True(leftTone.r < 0.7f && leftTone.g == 0 && leftTone.b == 0, leftTone.ToString());
        Assert.True(rightTone.r == 1 && rightTone.g > 0.02f && rightTone.g < 0.3f, rightTone.ToString());
        // Far from the tone the level is at the floor, drawn as dark blue.
        Assert.Equal(new Color(0, 0, 0.5f), spectrogram.GetPixel(400, 350));
        // Column 805 lies in the gap between the panels.
        Assert.Equal(Color.white, spectrogram.GetPixel(805, 146));
    }
}
