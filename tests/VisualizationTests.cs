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

/// <summary>J14 stimulus visualization: the PSD, the renderer's plots and ranges, saving as WAV.</summary>
public class VisualizationTests
{
    /// <summary>A stereo tone: 1 kHz, amplitude 0.5 on the left and 0.25 on the right, 0.5 s.</summary>
    private class ToneStimulus : StimulusBase
    {
        public override SoundBase ConstructSound() => new Sound(this);

        private class Sound : SoundBase
        {
            public Sound(StimulusBase stimulus) : base(stimulus) { }

            protected override IBGCStream BuildBuffer(bool target, int index) => new SimpleAudioClip(Tone(22050, 0.5f, 0.25f), 2);
        }
    }

    private static float[] Tone(int frames, float left, float right)
    {
        float[] samples = new float[2 * frames];
        for (int i = 0; i < frames; i++)
        {
            float value = (float)Math.Sin(2 * Math.PI * 1000 * i / 44100.0);
            samples[2 * i] = left * value;
            samples[2 * i + 1] = right * value;
        }
        return samples;
    }

    private static StimulusCollectionRenderer Build(bool withTone)
    {
        var collection = new StimulusCollection { TransformCollection = new TransformCollection() };
        if (withTone)
        {
            collection.Stimuli.Add(new ToneStimulus { ApplyToTargetInterval = true, TransformCollection = new TransformCollection() });
        }
        StimulusCollectionRenderer renderer = collection.ConstructSound(1);
        renderer.BuildSet(new[] { true });
        for (int i = 0; i < 500 && !renderer.AllSoundsReady; i++)
        {
            Thread.Sleep(10);
        }
        Assert.Empty(renderer.cachedExceptions);
        return renderer;
    }

    [Fact]
    public void DecomposeFindsTheToneAndItsPower()
    {
        float[] tone = Tone(44100, 1f, 1f).Where((x, i) => i % 2 == 0).ToArray();
        double[] psd = PowerSpectralDensity.Decompose(tone, 12, 50);

        Assert.Equal(2048, psd.Length);
        int peak = Array.IndexOf(psd, psd.Max());
        Assert.InRange(BGC.Mathematics.FrequencyDomain.GetComplexSampleFrequency(4096, peak, 44100), 995, 1005);
        Assert.Equal(-3.01, 10 * Math.Log10(psd.Sum(p => Math.Pow(10, p / 10))), 1);
        Assert.False(PowerSpectralDensity.IsClipped(tone, 0.95f, 0.25f));
        Assert.True(PowerSpectralDensity.IsClipped(tone.Select(x => Math.Clamp(3 * x, -1f, 1f)).ToArray(), 0.95f, 0.25f));
    }

    [Fact]
    public void PsdBoundsAreMultiplesOfTwentyAroundTheCurves()
    {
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
        StimulusCollectionRenderer renderer = Build(true);
        var left = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.LinePlot, AudioChannel.Left);
        var right = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.LinePlot, AudioChannel.Right);
        var both = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.Envelope, AudioChannel.Both);
        var psd = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.PowerPlot, AudioChannel.Both);
        var spectrogram = (SimplePlotData)renderer.GenerateGraphic(0, PlotType.SimpleSpectrogram, AudioChannel.Both);

        Assert.Equal(new Vector2(0, 0.5f), left.xBounds);
        Assert.Equal(0.5f, left.yBounds.y, 2);
        Assert.Equal(0.25f, right.yBounds.y, 2);
        Assert.Equal(0.5f, both.yBounds.y, 1);
        Assert.Equal(0f, psd.yBounds.y);
        Assert.Equal(0f, psd.yBounds.x % 20);
        Assert.Equal((1610, 400), (spectrogram.plot.width, spectrogram.plot.height));
        Assert.Equal(new Vector2(200, 16000), spectrogram.yBounds);
    }

    [Fact]
    public void EmptyCollectionGivesTheBlankPlot()
    {
        PlotData data = Build(false).GenerateGraphic(0, PlotType.PowerPlot, AudioChannel.Both);

        Assert.IsType<EmptyPlotData>(data);
        Assert.Equal(10, data.plot.width);
        Assert.Equal(Color.white, data.plot.GetPixel(3, 3));
    }

    [Fact]
    public void SaveWritesTheStimulusAsWav()
    {
        using App app = new App();
        string path = Path.Combine(app.DataPath, "tone.wav");
        Build(true).Save(0, path);

        Assert.True(WaveEncoding.LoadBGCStream(path, out IBGCStream saved));
        Assert.Equal(2, saved.Channels);
        Assert.Equal(22050, saved.ChannelSamples);
        Assert.Equal(0.5f, saved.Cache().Samples.Max(), 2);
    }
}
