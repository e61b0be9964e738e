/*
 * Builds one audio stream per slot for a StimulusCollection and draws diagnostic plots of those
 * streams. The constructor fixes the number of slots, creates one SoundBase per stimulus, wires
 * per-thread randomizers into the collection and enters the EvaluateOperators phase. BuildSet then
 * prepares every sound, enters GenerateNewStimuli and calls RebuildSubset. RebuildSubset marks the
 * chosen slots unready, records their target flags, snapshots two settings into static fields and
 * queues one thread-pool work item per slot. Each work item runs BuildBuffer, queues any exception
 * in cachedExceptions and then marks its slot ready. GetClip, GetClips, Save and the plot methods
 * read finished slots.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.AnalyticStreams;
using BGC.Audio.Filters;
using BGC.Audio.Visualization;
using BGC.Audio.Visualization.Spectrograms;
using BGC.Mathematics;
using BGC.Parameters;
using BGC.Settings;
using SoundParameters;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.SessionPlanning;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Exception = System.Exception;
using Random = System.Random;

// ReSharper disable once CheckNamespace
public partial class StimulusCollectionRenderer {
    /// <summary>
    /// Source of the stimuli, randomizers, generation phases and transforms used by every build.
    /// </summary>
    private readonly StimulusCollection stimulusCollection;

    public string errorReport;

    /// <summary>
    /// One SoundBase per stimulus, in collection order. They are created once in the constructor
    /// and shared by every slot build, including concurrent ones.
    /// </summary>
    readonly List<SoundBase> soundBases;
    /// <summary>
    /// Slot i holds the finished stream for buffer i. It stays null until its first successful
    /// build.
    /// </summary>
    readonly List<IBGCStream> stimuli;
    /// <summary>
    /// Written under _stimReadyLock. A slot becomes true once its build attempt ends, whether or
    /// not that attempt threw.
    /// </summary>
    readonly List<bool> stimReady;
    readonly List<bool> stimIsTarget;
    /// <summary>
    /// Build failures are stored here instead of propagating, because they happen on thread-pool
    /// threads where nothing else would catch them.
    /// </summary>
    public ConcurrentQueue<Exception> cachedExceptions = new ();

    readonly object _stimReadyLock = new ();

    /// <summary>
    /// Each thread gets its own System.Random, each seeded from CustomRandom.Next(), because one
    /// Random instance must not be shared across threads.
    /// </summary>
    readonly ThreadLocal<Random> _randomizer = new ThreadLocal<Random> (()
        => new Random (CustomRandom.Next ()));

    /// <summary>
    /// Resolves per calling thread, so the delegate handed to InitializeAllRandomizers returns the
    /// instance belonging to whichever thread invokes it.
    /// </summary>
    private Random Randomizer => _randomizer.Value;

    /// <summary>
    /// True only when no slot is false; with zero slots it is true.
    /// </summary>
    public bool AllSoundsReady => !stimReady.Contains (false);
    /// <summary>
    /// The index must be below the maxStimuli given to the constructor, or the List indexer throws.
    /// </summary>
    public bool SoundReady (int index) => stimReady[index];

    /// <summary>
    /// The lists are filled to maxStimuli, not just given that capacity, so later code can assign
    /// by index (stimuli[i] = ...) without adding.
    /// </summary>
    public StimulusCollectionRenderer (StimulusCollection stimulusCollection, int maxStimuli) {
        this.stimulusCollection = stimulusCollection;
        stimReady = new List<bool> (maxStimuli);
        stimuli = new List<IBGCStream> (maxStimuli);
        stimIsTarget = new List<bool> (maxStimuli);
        for (var i = 0; i < maxStimuli; i++) {
            stimuli.Add (null);
            stimIsTarget.Add (false);
            stimReady.Add (false);
        }

        // ToList runs ConstructSound once per stimulus now; a lazy query would build new sound
        // objects on every enumeration.
        soundBases = stimulusCollection.Stimuli.Select (x => x.ConstructSound ()).ToList ();
        stimulusCollection.InitializeAllRandomizers (() => Randomizer);
        stimulusCollection.InitiatePhase (GenerationPhase.EvaluateOperators);
    }

    /// <summary>
    /// Returns the first sound base of this type or a subtype and throws if there is none. The
    /// three lookups below follow the same pattern.
    /// </summary>
    public SpatialReleaseRenderer GetSRRenderer () {
        var result = soundBases.OfType<SpatialReleaseRenderer> ().FirstOrDefault ();
        if (result == null) throw new Exception ("SpatialReleaseRenderer not found!");
        return result;
    }

    public SpatialReleasePipesRenderer GetSRPipesRenderer () {
        var result = soundBases.OfType<SpatialReleasePipesRenderer> ().FirstOrDefault ();
        if (result == null) throw new Exception ("SpatialReleasePipesRenderer not found!");
        return result;
    }

    public DichoticSentencesRenderer GetDSIRenderer () {
        var result = soundBases.OfType<DichoticSentencesRenderer> ().FirstOrDefault ();
        if (result == null) throw new Exception ("DichoticSentencesRenderer not found!");
        return result;
    }

    public DigitSequenceRenderer GetDigitSequenceRenderer () {
        var result = soundBases.OfType<DigitSequenceRenderer> ().FirstOrDefault ();
        if (result == null) throw new Exception ("DigitSequenceRenderer not found!");
        return result;
    }

    /// <summary>
    /// Constant true, so RebuildSubset always takes the thread-pool branch and the
    /// SeriesBuildMethod loop does not run.
    /// </summary>
    private bool BuildParallel => true;

    /// <summary>
    /// This is an iterator, so the readiness check runs on the first MoveNext and not when GetClips
    /// is called. Slots come out in index order, including any still null after a failed first
    /// build.
    /// </summary>
    public virtual IEnumerable<IBGCStream> GetClips () {
        if (!AllSoundsReady) throw new Exception ("Sounds not ready!");
        for (int i = 0; i < stimuli.Count; i++) {
            yield return stimuli[i];
        }
    }

    /// <summary>
    /// Ready only means the build attempt ended. If BuildBuffer threw, the slot keeps its previous
    /// stream, or null.
    /// </summary>
    public virtual IBGCStream GetClip (int index) {
        if (!SoundReady (index)) throw new Exception ($"Sound {index} not ready!");
        return stimuli[index];
    }

    /// <summary>
    /// isTarget is enumerated twice, once by Count and once by foreach, so it must yield the same
    /// sequence both times. Example: isTarget {true,false} with startingIndex 3 marks slots 3 and 4
    /// unready, sets stimIsTarget[3]=true and stimIsTarget[4]=false, then queues two work items.
    /// </summary>
    public void RebuildSubset (IEnumerable<bool> isTarget, int startingIndex) {
        var numTargets = isTarget.Count ();
        // Slots are flagged unready before any work is queued, so readers cannot see a slot as
        // ready while its rebuild is pending.
        lock (_stimReadyLock) {
            for (int i = 0; i < numTargets; i++) {
                stimReady[startingIndex + i] = false;
            }
        }

        int bufferNumber = startingIndex;
        foreach (bool target in isTarget) {
            stimIsTarget[bufferNumber++] = target;
        }

        // The values go into static fields, so the latest call on any renderer sets them for every
        // instance. They are written before any work item is queued.
        cachedSafetyLimit = SettingsMenu.SatefyLimit;
        cachedClippingResponse = (ClippingResponse)BaseSettingsMenu.GetSettingInt ("ClippingResponse");

        if (BuildParallel) {
            SoundExceptionMonitor.QueueSoundForMonitoring (this);
            for (int i = startingIndex; i < startingIndex + numTargets; i++) {
                // One work item per slot. Completion order is unspecified, and the items run
                // BuildBuffer concurrently against the shared collection and soundBases.
                ThreadPool.QueueUserWorkItem (BuildStimulus,
                    new BuilderInfo (this, stimIsTarget[i], i));
            }
        } else {
            for (int i = startingIndex; i < startingIndex + numTargets; i++) {
                SeriesBuildMethod (stimIsTarget[i], i);
            }
        }
    }

    /// <summary>
    /// Rebuilds one slot by passing a one-element subset.
    /// </summary>
    public void RebuildStimulus (bool target, int index) =>
        RebuildSubset (new[] { target }, index);

    /// <summary>
    /// Use this for a fresh set: every sound is prepared and the phase moves to GenerateNewStimuli
    /// before slots are rebuilt from index 0.
    /// </summary>
    public void BuildSet (IEnumerable<bool> isTarget) {
        foreach (var sound in soundBases) {
            sound.PrepareForBuilding ();
        }

        stimulusCollection.InitiatePhase (GenerationPhase.GenerateNewStimuli);
        RebuildSubset (isTarget, 0);
    }

    /// <summary>
    /// QueueUserWorkItem passes a single object, so the renderer, target flag and slot index travel
    /// together in this struct, which is boxed.
    /// </summary>
    readonly struct BuilderInfo {
        public readonly StimulusCollectionRenderer stimulusCollectionRenderer;
        public readonly bool target;
        public readonly int index;

        public BuilderInfo (StimulusCollectionRenderer stimulusCollectionRenderer, bool target, int index) {
            this.stimulusCollectionRenderer = stimulusCollectionRenderer;
            this.target = target;
            this.index = index;
        }
    }

    /// <summary>
    /// Thread-pool callback that unboxes the BuilderInfo and hands off to the instance's
    /// ParallelBuildMethod.
    /// </summary>
    static void BuildStimulus (object stateInfo) {
        var info = (BuilderInfo)stateInfo;
        info.stimulusCollectionRenderer.ParallelBuildMethod (info.target, info.index);
    }

    /// <summary>
    /// Defaults in effect until the first RebuildSubset overwrites them.
    /// </summary>
    public static bool cachedSafetyLimit = true;
    public static ClippingResponse cachedClippingResponse = ClippingResponse.ThrowError;

    /// <summary>
    /// Catches any build exception and still marks the slot ready, so code waiting on
    /// AllSoundsReady does not wait forever on a failed slot.
    /// </summary>
    public void SeriesBuildMethod (bool target, int index) {
        try {
            BuildBuffer (target, index);
        } catch (Exception ex) {
            cachedExceptions.Enqueue (ex);
        }

        lock (_stimReadyLock) {
            stimReady[index] = true;
        }
    }

    /// <summary>
    /// Same body as SeriesBuildMethod, but runs on a thread-pool thread.
    /// </summary>
    public void ParallelBuildMethod (bool target, int index) {
        try {
            BuildBuffer (target, index);
        } catch (Exception ex) {
            cachedExceptions.Enqueue (ex);
        }

        lock (_stimReadyLock) {
            stimReady[index] = true;
        }
    }

    /// <summary>
    /// Works in two passes. Sound bases without the deferred feature are built first and summed in
    /// a StreamAdder. If any deferred bases exist, each one is told that summed duration before
    /// being built and added to the sum.
    /// </summary>
    void BuildBuffer (bool target, int index) {
        // Set on every build, from every worker, before any stream is produced.
        stimulusCollection.InitiatePhase (GenerationPhase.PerformFilters);

        // A lazy query: Count() and the foreach below each re-run UtilizesDeferredFeature on every
        // base.
        var deferredStreams = soundBases.Where (x => x.UtilizesDeferredFeature ());
        // Null results from BuildStream are dropped, so a sound base may add nothing to a given
        // slot.
        var transientStreams = new StreamAdder (soundBases.Where (x => !x.UtilizesDeferredFeature ()).Select (x => x.BuildStream (target, index)).Where (x => x != null));
        if (deferredStreams.Count () != 0) {
            // Measured once before any deferred stream is added, so every deferred stream gets the
            // duration of the non-deferred mix and not of one another.
            var tempDuration = transientStreams.Duration ();
            foreach (var renderer in deferredStreams) {
                renderer.UpdateDeferredDuration (tempDuration);
                var stream = renderer.BuildStream (target, index);
                if (stream != null) transientStreams.AddStream (stream);
            }
        }

        // The slot is assigned only after the whole chain succeeds, so a throw anywhere earlier
        // leaves the previous stream in place.
        stimuli[index] = stimulusCollection.TransformCollection.ApplyTransforms (transientStreams, target)
            .HandleClippingMonitor ().Cache ().SafeStereoUpChannel ();
    }

    /// <summary>
    /// The stream is reset first so reading starts from its beginning. Mono output is upmixed to
    /// two channels before writing. Only IOException is caught; any other exception reaches the
    /// caller.
    /// </summary>
    public void Save (int index, string filepath) {
        try {
            stimuli[index].Reset ();
            var tempStream = stimuli[index].SlowRangeFitter ();
            if (tempStream.Channels == 1) tempStream = tempStream.UpChannel (2);
            WaveEncoding.SaveStream (filepath, tempStream, true);
        } catch (System.IO.IOException exception) {
            Debug.LogException (exception);
            // Error getting or setting audio to storage
        }
    }

    /// <summary>
    /// Returns a blank image when the collection has no stimuli. The two spectrogram types make the
    /// same call except for the last argument, -40 versus -300.
    /// </summary>
    public PlotData GenerateGraphic (int index, PlotType plotType, AudioChannel channel) {
        if (stimulusCollection.Stimuli.Count == 0) return GenerateEmptyGraphic ();
        switch (plotType) {
            case PlotType.SimpleSpectrogram:
                return GetSpectrogram (200, 16000, false, index, channel, -40);
            case PlotType.DetailedSpectrogram:
                return GetSpectrogram (200, 16000, false, index, channel, -300);
            case PlotType.LinePlot:
                return GetLinePlot (index, channel);
            case PlotType.Envelope:
                return RenderEnvelope (index, channel);
            case PlotType.PowerPlot:
                return GetPowerSpectralDensity (false, index, channel);
        }

        Debug.LogError ($"Unexpected PlotType: {plotType}");
        return GenerateEmptyGraphic ();
    }

    /// <summary>
    /// A 10x10 all-white texture used whenever there is nothing to plot.
    /// </summary>
    EmptyPlotData GenerateEmptyGraphic () {
        var data = new EmptyPlotData { plot = new Texture2D (10, 10) { wrapMode = TextureWrapMode.Clamp } };

        for (var i = 0; i < 10; i++) {
            for (var j = 0; j < 10; j++) {
                data.plot.SetPixel (i, j, UnityEngine.Color.white);
            }
        }

        data.plot.Apply ();
        return data;
    }

    /// <summary>
    /// Column i follows the decomposition's first dimension, shifted by xOffset. Row j maps to a
    /// frequency between freqLB and freqUB, either linearly or geometrically. Example: geometric
    /// mode with freqLB 200, freqUB 16000 and freqPixels 3 gives rows at 200, about 1789 (the
    /// square root of 200*16000) and 16000. freqPixels must be above 1 for the fraction to be
    /// defined.
    /// </summary>
    static void FillSpectrogram (SpectralDecomp decomp, Texture2D tex, bool linear, double freqLB, double freqUB,
        double minAmplitude, int xOffset, int freqPixels) {
        var columnCount = decomp.spectralValues.GetLength (0);
        for (int i = 0; i < columnCount; i++) {
            for (int j = 0; j < freqPixels; j++) {
                double fraction = ((double)j) / (freqPixels - 1);
                double frequency;
                if (linear) {
                    frequency = GeneralMath.Lerp (freqLB, freqUB, fraction);
                } else {
                    frequency = System.Math.Pow (freqUB, fraction) * System.Math.Pow (freqLB, 1 - fraction);
                }

                // The colour is the interpolated value at (i, frequency), mapped by JetMapLimit
                // between minAmplitude and 0.
                tex.SetPixel (i + xOffset, j, // +xOffset because we are in a clip-region.
                    decomp.Linterp (i, frequency).JetMapLimit (minAmplitude, 0));
            }
        }
    }

    /// <summary>
    /// Passes 12 and a channel number (0 or 1) to DecomposeAndShift. For Both, the channel with the
    /// lower total power has its whole curve lowered by the difference between the totals. Example:
    /// left total 10, right total 4 lowers every right bin by 6.
    /// </summary>
    PlotData GetPowerSpectralDensity (bool linear, int index, AudioChannel channel) {
        if (!SoundReady (index)) {
            Debug.LogError ("Sound wasn't ready");
            return GenerateEmptyGraphic ();
        }
        double[] psdLeft = null;
        double[] psdRight = null;

        switch (channel) {
            case AudioChannel.Left: {
                psdLeft = PowerSpectralDensity.DecomposeAndShift (stimuli[index], 12, 0).Item1;
                break;
            }
            case AudioChannel.Right: {
                psdRight = PowerSpectralDensity.DecomposeAndShift (stimuli[index], 12, 1).Item1;
                break;
            }
            case AudioChannel.Both: {
                (psdLeft, var leftTotalPower) =
                    PowerSpectralDensity.DecomposeAndShift (stimuli[index], 12, 0);
                (psdRight, var rightTotalPower) =
                    PowerSpectralDensity.DecomposeAndShift (stimuli[index], 12, 1);

                if (leftTotalPower > rightTotalPower) {
                    var powerDifference = leftTotalPower - rightTotalPower;
                    for (int i = 0; i < psdRight.Length; i++) {
                        psdRight[i] -= powerDifference;
                    }
                } else if (leftTotalPower < rightTotalPower) {
                    var powerDifference = rightTotalPower - leftTotalPower;
                    for (int i = 0; i < psdLeft.Length; i++) {
                        psdLeft[i] -= powerDifference;
                    }
                }

                break;
            }
            default:
                throw new ArgumentException ($"Unexpected Channel: {channel}");
        }

        // Always passes linear=false and an 800-pixel square.
        return DrawPSDPlot (800, linear, stimuli[index].SamplingRate, psdLeft, psdRight);
    }

    /// <summary>
    /// At least one array must be non-null. The x axis runs from floor(nyquist / bins) up to
    /// nyquist; for example, 44100 Hz with 2048 bins gives 10 to 22050.
    /// </summary>
    public static PlotData DrawPSDPlot (int pixelSize, bool linear, float samplingRate,
        double[] psdLeft, double[] psdRight) {
        int freqSampleCount = psdLeft != null ? psdLeft.Length : psdRight.Length;
        double freqUB = samplingRate / 2f;
        double freqLB = Math.Floor (freqUB / freqSampleCount);

        int freqPixels = pixelSize;
        int powerPixels = pixelSize;

        var tex = new Texture2D (freqPixels, powerPixels) { wrapMode = TextureWrapMode.Clamp };

        //Setup Bounds
        double minValue = psdLeft != null ? psdLeft.Min () : psdRight.Min ();
        if (psdLeft != null && psdRight != null) minValue = Math.Min (minValue, psdRight.Min ());
        // Bounds are rounded outward to multiples of 10, then of 20. Example: min -87 becomes -90
        // and then -100; max 13 becomes 20 and stays 20, giving a range of 120.
        minValue = 10 * Math.Floor (minValue / 10d);

        double maxValue = psdLeft != null ? psdLeft.Max () : psdRight.Max ();
        if (psdLeft != null && psdRight != null) maxValue = Math.Max (maxValue, psdRight.Max ());
        maxValue = 10 * Math.Ceiling (maxValue / 10d);

        //Round down 20s
        minValue = Math.Floor (minValue / 20) * 20;
        maxValue = Math.Ceiling (maxValue / 20) * 20;

        double valueRange = maxValue - minValue;

        //Value to Y Pixel
        Func<double, int> toY = (value) => (int)Math.Floor (powerPixels * ((value - minValue) / valueRange));

        //value to X pixel in log scale
        Func<double, int> toXLog = (value) =>
            (int)Math.Floor (freqPixels * (Math.Log (value / freqLB) / Math.Log (freqUB / freqLB)));
        //value to X pixel in linear scale
        Func<double, int> toXLinear =
            (value) => (int)Math.Floor (freqPixels * ((value - freqLB) / (freqUB - freqLB)));
        Func<double, int> toX = linear ? toXLinear : toXLog;

        //Point function that gives sample frequency
        Func<int, double> pointFunc = (sample) =>
            FrequencyDomain.GetComplexSampleFrequency (2 * freqSampleCount, sample, samplingRate);

        //Background
        for (var i = 0; i < freqPixels; i++) {
            for (var j = 0; j < powerPixels; j++) {
                tex.SetPixel (i, j, UnityEngine.Color.white);
            }
        }

        //Horizontal Lines
        for (var i = maxValue - 20; i > minValue; i -= 20) {
            var y = toY (i);
            if (y < 0 || y >= powerPixels) break;

            for (var j = 0; j < freqPixels; j++) {
                tex.SetPixel (j, y, UnityEngine.Color.black);
            }
        }

        // Extra line at value 0, drawn only when 0 falls inside the vertical range.
        var zeroY = toY (0);
        if (zeroY >= 0 && zeroY < powerPixels) {
            for (var i = 0; i < freqPixels; i++) {
                tex.SetPixel (i, zeroY, UnityEngine.Color.black);
            }
        }

        //Vertical Lines
        if (linear) {
            //Log10 lines
            for (var i = Math.Pow (10, Math.Ceiling (Math.Log10 (freqLB))); i <= freqUB; i *= 10) {
                var x = toX (i);
                if (x < 0 || x > freqPixels) break;
                for (var j = 0; j < powerPixels; j++) {
                    tex.SetPixel (x, j, UnityEngine.Color.black);
                }
            }
        } else {
            //Log10 lines
            for (var i = Math.Pow (10, Math.Ceiling (Math.Log10 (freqLB))); i <= freqUB; i *= 10) {
                var x = toX (i);
                if (x < 0 || x > freqPixels) break;
                for (var j = 0; j < powerPixels; j++) {
                    tex.SetPixel (x, j, UnityEngine.Color.black);
                }
            }
        }

        // Bin 0 and the last bin are skipped; points run from index 1 to Length-2. pointFunc gives
        // each bin's frequency for an FFT of size 2*bins. Right is drawn red first and left blue
        // afterwards, so left covers right where the two overlap.
        if (psdRight != null) {
            var prevX = toX (pointFunc (1));
            var prevY = toY (psdRight[1]);
            for (var i = 2; i < psdRight.Length - 1; i++) {
                var tempX1 = prevX;
                var tempX2 = prevX = toX (pointFunc (i));
                var tempY1 = prevY;
                var tempY2 = prevY = toY (psdRight[i]);

                PlotUtility.DrawLine (tempX1, tempY1, tempX2, tempY2, tex, UnityEngine.Color.red);
            }
        }

        if (psdLeft != null) {
            var prevX = toX (pointFunc (1));
            var prevY = toY (psdLeft[1]);
            for (var i = 2; i < psdLeft.Length - 1; i++) {
                var tempX1 = prevX;
                var tempX2 = prevX = toX (pointFunc (i));
                var tempY1 = prevY;
                var tempY2 = prevY = toY (psdLeft[i]);
                PlotUtility.DrawLine (tempX1, tempY1, tempX2, tempY2, tex, UnityEngine.Color.blue);
            }
        }

        tex.Apply ();

        PlotData data = new SimplePlotData {
            plot = tex,
            xBounds = new Vector2 ((float)freqLB, (float)freqUB),
            yBounds = new Vector2 ((float)minValue, (float)maxValue)
        };

        return data;
    }

    /// <summary>
    /// Samples are hard-clipped and cached. For Both, they are interleaved stereo: even indices are
    /// drawn red and odd indices blue with stride 2. A single isolated channel is drawn with stride
    /// 1 in red (Left) or blue (Right).
    /// </summary>
    PlotData GetLinePlot (int index, AudioChannel channel) {
        if (!SoundReady (index)) {
            Debug.LogError ("Sound wasn't ready");
            return GenerateEmptyGraphic ();
        }

        var tex = new Texture2D (800, 800) { wrapMode = TextureWrapMode.Clamp };

        //Setup
        float[] samples;
        switch (channel) {
            case AudioChannel.Left: {
                samples = stimuli[index].IsolateChannel (0).HardClip ().Cache ().Samples;
                break;
            }
            case AudioChannel.Right: {
                samples = stimuli[index].IsolateChannel (1).HardClip ().Cache ().Samples;
                break;
            }
            case AudioChannel.Both: {
                samples = stimuli[index].HardClip ().Cache ().Samples;
                break;
            }
            default:
                throw new ArgumentException ($"Unexpected Channel: {channel}");
        }

        // Duration spreads the whole stream across the 800-pixel width.
        float time = (float)stimuli[index].Duration ();
        float amplitudeMax = 0;
        for (var i = 0; i < samples.Length; i++) {
            if (samples[i] > amplitudeMax) amplitudeMax = samples[i];
            else if (-samples[i] > amplitudeMax) amplitudeMax = -samples[i];
        }

        // Scales the peak absolute sample to half the height. Example: a peak of 0.5 gives scaleY
        // 800, so a sample of 0.25 lands at row 400 + 200 = 600.
        float scaleY = 800 / (2 * amplitudeMax);

        //Background
        for (var i = 0; i < 800; i++) {
            for (var j = 0; j < 800; j++) {
                tex.SetPixel (i, j, UnityEngine.Color.white);
            }
        }

        var zero = 400;

        for (var i = 0; i < 800; i++) {
            tex.SetPixel (i, zero, UnityEngine.Color.black);
        }

        switch (channel) {
            case AudioChannel.Left: {
                RenderInterwovenData (samples, stimuli[index].SamplingRate, 0, 1, scaleY, time, tex,
                    UnityEngine.Color.red);
                break;
            }
            case AudioChannel.Right: {
                RenderInterwovenData (samples, stimuli[index].SamplingRate, 0, 1, scaleY, time, tex,
                    UnityEngine.Color.blue);
                break;
            }
            case AudioChannel.Both: {
                RenderInterwovenData (samples, stimuli[index].SamplingRate, 0, 2, scaleY, time, tex,
                    UnityEngine.Color.red);
                RenderInterwovenData (samples, stimuli[index].SamplingRate, 1, 2, scaleY, time, tex,
                    UnityEngine.Color.blue);
                break;
            }
            default:
                throw new ArgumentException ($"Unexpected Channel: {channel}");
        }

        tex.Apply ();

        PlotData data = new SimplePlotData {
            plot = tex,
            xBounds = new Vector2 (0f, time),
            yBounds = new Vector2 (-amplitudeMax, amplitudeMax)
        };

        return data;
    }

    /// <summary>
    /// Takes every stride-th sample starting at sampleOffset. x = i*width/(rate*timeMax), so the
    /// full duration spans the width; for example, rate 44100, 2 s and width 800 put sample 44100
    /// at x 400. y is measured from the vertical centre.
    /// </summary>
    static void RenderInterwovenData (float[] samples, double samplingRate, int sampleOffset, int stride,
        float amplitudeFactor, float timeMax, Texture2D tex, UnityEngine.Color color) {
        int sampleCount = samples.Length / stride;

        int tempX2 = 0;
        int tempY2 = tex.height / 2 + (int)Math.Floor (amplitudeFactor * samples[sampleOffset]);
        for (var i = 1; i < sampleCount; i++) {
            int tempX1 = tempX2;
            tempX2 = (int)Math.Floor (i * tex.width / (samplingRate * timeMax));
            int tempY1 = tempY2;
            tempY2 = tex.height / 2 + (int)Math.Floor (amplitudeFactor * samples[stride * i + sampleOffset]);

            PlotUtility.DrawLine (tempX1, tempY1, tempX2, tempY2, tex, color);
        }
    }

    /// <summary>
    /// The cached stream is split into two streams, each turned into an envelope, then merged and
    /// cached. The merged buffer is read as interleaved pairs: even indices as left, odd indices as
    /// right.
    /// </summary>
    PlotData RenderEnvelope (int index, AudioChannel channel) {
        if (!SoundReady (index)) {
            Debug.LogError ("Sound wasn't ready");
            return GenerateEmptyGraphic ();
        }

        var tex = new Texture2D (800, 800) { wrapMode = TextureWrapMode.Clamp };
        var tempStream = stimuli[index].StreamCache ().Split (out var altStream).ToAnalyticStream ().ToEnvelopeStream ();
        var tempStream2 = altStream.ToAnalyticStream ().ToEnvelopeStream ();

        var samples =
            new StreamMergeFilter (new IBGCStream[] { tempStream, tempStream2 }).HardClip ().Cache ()
            .Samples;

        float time = (float)stimuli[index].Duration ();
        float leftMax = 0, rightMax = 0;
        // Tracks the peak absolute value per channel across the interleaved pairs.
        for (var i = 0; i < samples.Length / 2; i++) {
            if (samples[2 * i] > leftMax) leftMax = samples[2 * i];
            else if (samples[2 * i] < -leftMax) leftMax = -samples[2 * i];

            if (samples[2 * i + 1] > rightMax) rightMax = samples[2 * i + 1];
            else if (samples[2 * i + 1] < -rightMax) rightMax = -samples[2 * i + 1];
        }

        float amplitudeMax;
        switch (channel) {
            case AudioChannel.Left: {
                amplitudeMax = leftMax;
                break;
            }
            case AudioChannel.Right: {
                amplitudeMax = rightMax;
                break;
            }
            case AudioChannel.Both: {
                amplitudeMax = Math.Max (leftMax, rightMax);
                break;
            }
            default:
                throw new ArgumentException ($"Unexpected Channel: {channel}");
        }

        // Scaled by the peak of the selected channel, or the larger peak for Both.
        float scaleY = 800 / (2 * amplitudeMax);

        //Background
        for (var i = 0; i < 800; i++) {
            for (var j = 0; j < 800; j++) {
                tex.SetPixel (i, j, UnityEngine.Color.white);
            }
        }

        var zero = 400;

        for (var i = 0; i < 800; i++) {
            tex.SetPixel (i, zero, UnityEngine.Color.black);
        }

        var sampleCount = samples.Length / 2;

        int offsetY;
        // Each envelope is mirrored above and below the centre row. Right is drawn red first, then
        // left blue, so left covers right where they overlap.
        if (channel == AudioChannel.Right || channel == AudioChannel.Both) {
            offsetY = 1;
            int tempX2 = 0;
            int tempY2 = (int)Math.Floor (scaleY * samples[offsetY]);
            for (var i = 1; i < sampleCount; i++) {
                int tempX1 = tempX2;
                // Same time-to-x mapping as RenderInterwovenData, using a fixed width of 800.
                tempX2 = (int)Math.Floor (i * 800 / (stimuli[index].SamplingRate * time));
                int tempY1 = tempY2;
                tempY2 = (int)Math.Floor (scaleY * (samples[2 * i + offsetY]));

                PlotUtility.DrawLine (tempX1, zero + tempY1, tempX2, zero + tempY2, tex, UnityEngine.Color.red);
                PlotUtility.DrawLine (tempX1, zero - tempY1, tempX2, zero - tempY2, tex, UnityEngine.Color.red);
            }
        }

        if (channel == AudioChannel.Left || channel == AudioChannel.Both) {
            offsetY = 0;
            int tempX2 = 0;
            int tempY2 = (int)Math.Floor (scaleY * samples[offsetY]);
            for (var i = 1; i < sampleCount; i++) {
                int tempX1 = tempX2;
                tempX2 = (int)Math.Floor (i * 800 / (stimuli[index].SamplingRate * time));
                int tempY1 = tempY2;
                tempY2 = (int)Math.Floor (scaleY * (samples[2 * i + offsetY]));

                PlotUtility.DrawLine (tempX1, zero + tempY1, tempX2, zero + tempY2, tex, UnityEngine.Color.blue);
                PlotUtility.DrawLine (tempX1, zero - tempY1, tempX2, zero - tempY2, tex, UnityEngine.Color.blue);
            }
        }

        tex.Apply ();

        // The y bounds are symmetric because the envelope is drawn mirrored around zero.
        PlotData data = new SimplePlotData {
            plot = tex,
            xBounds = new Vector2 (0f, time),
            yBounds = new Vector2 (-amplitudeMax, amplitudeMax)
        };

        return data;
    }
}
