/*
 * Runs the dichotic sentences task end to end and tests its parts directly. WriteAssessment and
 * WriteSentences write an assessment file and six tone WAVs as the sentence audio. Prepare puts
 * the assessment into a battery followed by an instruction stage titled After, and ReadLog parses
 * the JSON logs a run leaves. ForgetModuleFolder clears a static field by reflection before each
 * setup, because the library otherwise keeps the module folder of the first data path. Other tests
 * download modules from a local server, draw trials straight from the renderer, and step talker
 * and callsign randomizers through generation phases with a deterministic Random.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LightJson;
using LightJson.Serialization;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.SpatialRelease;
using Xunit;

/// <summary>Dichotic sentences task, module downloads, spatial-release selections.</summary>
public class DichoticTests
{
    /// <summary>
    /// FixedPresentation with TrialCount ends the task after that many trials; the skip button and
    /// DisplayFeedback are what the tests click and read.
    /// </summary>
    internal static void WriteAssessment(App app, int trials) => BatteryTests.Write(app, "Assessments/DSI English.json",
        "{\"Name\":\"DSI English\",\"TaskConfiguration\":{\"Type\":\"DSITask\",\"InterTrialInterval\":0.1,\"FeedbackDuration\":1.0," +
        "\"SkipCheckType\":{\"Type\":\"SkipCheck\",\"ShowSkipButton\":true},\"Algorithm\":{\"Type\":\"FixedPresentation\",\"TrialCount\":" + trials + "}}," +
        "\"StimulusCollection\":{\"Stimuli\":[{\"Type\":\"DichoticSentences\",\"SelectedLanguage\":{\"Type\":\"DichoticLanguageSelector\",\"SentenceLanguage\":\"English\"}}]}," +
        "\"TestingFeatures\":{\"DisplayFeedback\":true}}");

    /// <summary>The DSI English module: six 0.2 s tones for the sentences.</summary>
    internal static void WriteSentences(App app)
    {
        // Cleared first so the library resolves the module folder under this app's data path.
        ForgetModuleFolder();
        string folder = Path.Combine(app.DataPath, "Modules", "DSI", "DSI English Audio");
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 6; i++)
        {
            // Each file holds 8820 samples, 0.2 s at 44.1 kHz, of a sine at 300 + 100·i Hz: 300 Hz
            // for DSI_1 up to 800 Hz for DSI_6, at amplitude 8000.
            Wav(Path.Combine(folder, $"DSI_{i + 1}.wav"), Enumerable.Range(0, 8820).Select(s => (short)(8000 * Math.Sin(2 * Math.PI * (300 + 100 * i) * s / 44100.0))));
        }
    }

    /// <summary>Writes a mono 44.1 kHz 16-bit WAV file.</summary>
    internal static string Wav(string path, IEnumerable<short> samples)
    {
        // Collected first because the header needs the byte count before any sample is written.
        short[] data = samples.ToArray();
        using BinaryWriter w = new BinaryWriter(File.Create(path));
        // The RIFF size is 36 header bytes plus the data; after the fmt chunk size 16, 0x10001
        // writes PCM format 1 and one channel as two little-endian 16-bit values.
        w.Write("RIFF"u8); w.Write(36 + 2 * data.Length); w.Write("WAVEfmt "u8); w.Write(16); w.Write(0x10001);
        // 44100 Hz rate, 88200 bytes per second, then 0x100002 packs block align 2 with 16 bits
        // per sample; the data chunk is two bytes per sample.
        w.Write(44100); w.Write(88200); w.Write(0x100002); w.Write("data"u8); w.Write(2 * data.Length);
        Array.ForEach(data, w.Write);
        // Returning the path lets Noise's results be joined straight into the MICROPHONE_WAV list.
        return path;
    }

    /// <summary>The library keeps the module folder of the first data path the process used.</summary>
    private static void ForgetModuleFolder() => typeof(DichoticSentencesLibrary)
        .GetField("dsiModuleDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    private static App Prepare(int trials)
    {
        // The After instruction stage follows the assessment, so its title shows that the task has
        // ended.
        App app = BatteryTests.Prepare("\"Main\"", ("Main", "{\"Type\":\"SharedAssessment\",\"AssessmentName\":\"DSI English\"}," +
            BatteryTests.Instructions("After")));
        WriteAssessment(app, trials);
        // Reset after the assessment is written so the next lookup uses this app's data path.
        ForgetModuleFolder();
        return app;
    }

    /// <summary>
    /// Single throws unless exactly one prefix_*.json file exists in the default user's log folder.
    /// </summary>
    internal static JsonObject ReadLog(App app, string prefix) => JsonReader.ParseFile(
        Directory.GetFiles(Path.Combine(app.DataPath, "Users", "Default", "Logs"), prefix + "_*.json").Single()).AsJsonObject;

    [Fact]
    public void TaskPlaysSentencesScoresTwoResponsesOnceLogsAndEndsWithTheAlgorithm()
    {
        using App app = Prepare(2);
        WriteSentences(app);
        string wav = Path.Combine(app.DataPath, "out.wav");
        // Makes the app write its played audio to this file, which is read back at the end.
        Environment.SetEnvironmentVariable("AUDIO_OUTPUT_WAV", wav);
        List<string> feedback = new List<string>();
        // Cleared in finally so a failing run never leaves later tests writing audio here.
        try
        {
            app.Start();
            BatteryTests.Begin(app);
            for (int trial = 0; trial < 2; trial++)
            {
                // The first answer button turning enabled marks the start of each trial's response
                // window.
                Assert.True(app.WaitFor(() => app.Screen().Split('\n').Any(l => l.Contains("taskButtons0  Button") && !l.Contains("(disabled)"))));
                // Trial t answers sentences 2t and 2t+1 (0 and 1, then 2 and 3); whether that is
                // correct depends on the randomly drawn targets.
                app.Do($"click taskButtons{2 * trial}");
                app.Do($"click taskButtons{2 * trial + 1}");
                // A click past the targets doesn't score the trial again
                app.Do("click taskButtons5");
                // The feedback is the first quoted value on the feedbackText line.
                feedback.Add(app.Screen().Split('\n').Single(l => l.Contains("feedbackText")).Split('"')[1]);
            }
            BatteryTests.Until(app, "titleText  Text \"After\"");
        }
        finally
        {
            Environment.SetEnvironmentVariable("AUDIO_OUTPUT_WAV", null);
        }

        JsonArray trials = ReadLog(app, "DSI English")["Log"].AsJsonArray;
        Assert.Equal(2, trials.Count);
        for (int i = 0; i < 2; i++)
        {
            int[] targets = trials[i]["Targets"].AsJsonArray.Select(x => x.AsInteger).ToArray();
            // Only the two answers are logged; the extra taskButtons5 click adds no response.
            Assert.Equal(new[] { 2 * i, 2 * i + 1 }, trials[i]["Responses"].AsJsonArray.Select(x => x.AsInteger));
            Assert.Equal(2, targets.Distinct().Count());
            // A trial is correct only when both of its targets are among the two answers.
            bool correct = targets.All(t => t == 2 * i || t == 2 * i + 1);
            Assert.Equal(correct, trials[i]["CorrectResponse"].AsBoolean);
            Assert.Equal(correct ? "Correct" : "Incorrect", feedback[i]);
        }
        JsonObject results = ReadLog(app, "Battery")["Log"][0]["Data"]["Results"].AsJsonObject;
        // The battery summary's hits and misses must agree with the per-trial feedback.
        Assert.Equal(feedback.Count(f => f == "Correct"), results["Hits"].AsInteger);
        Assert.Equal(feedback.Count(f => f == "Incorrect"), results["Misses"].AsInteger);

        byte[] played = File.ReadAllBytes(wav);
        // Past the 44-byte header (22 shorts), more than 4410 samples must exceed 1000 in
        // magnitude, showing the tones reached the output.
        Assert.True(Enumerable.Range(22, played.Length / 2 - 22).Count(i => Math.Abs(BitConverter.ToInt16(played, 2 * i)) > 1000) > 44100 / 10);
    }

    [Fact]
    public void SkipAsksThenMovesOnAndAMissingModuleShowsTheErrorBreak()
    {
        using (App app = Prepare(5))
        {
            WriteSentences(app);
            app.Start();
            BatteryTests.Begin(app);
            BatteryTests.Until(app, "skipTrialButton");
            app.Do("click skipTrialButton");
            Assert.Contains("Are you sure you want to skip the current task?", app.Screen());
            // buttonB declines the skip and leaves the task scene in place.
            app.Do("click buttonB");
            Assert.Contains("DichoticSentencesTaskScene/quitButton", app.Screen());
            app.Do("click skipTrialButton");
            // buttonA confirms the skip and the battery moves on to the After stage.
            app.Do("click buttonA");
            BatteryTests.Until(app, "titleText  Text \"After\"");
            // A skipped assessment writes no Battery log file.
            Assert.Empty(Directory.GetFiles(Path.Combine(app.DataPath, "Users", "Default", "Logs"), "Battery_*.json"));
        }
        using (App app = Prepare(5))
        {
            app.Start();
            BatteryTests.Begin(app);
            // Without WriteSentences this data path has no sentence audio, so the battery shows
            // the missing-module break instead of the task.
            BatteryTests.Until(app, "breakText  Text \"Missing Module for assessment: DSI English\"");
        }
    }

    [Fact]
    public void ModulesPageDownloadsDsiEnglishAndTheNoiseAndShowsThemAvailable()
    {
        string repo = AppContext.BaseDirectory;
        // Climbs from the test binaries to the folder holding App.slnx, where the stub module
        // server's folder lives.
        while (!File.Exists(Path.Combine(repo, "App.slnx")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        // Serve returns the address that the app uses as its module server.
        string server = App.Serve(ModuleServer.Run, "--folder", Path.Combine(repo, "stubs", "Servers", "modules"));
        using App app = new App($"{{\"AppServerURL\":\"http://localhost:1\",\"ModuleServerURL\":\"{server}\"}}");
        // Reset so the module status is read under this app's data path.
        ForgetModuleFolder();
        app.Start();
        app.Do("click modulesTab");
        Assert.Contains("dsiEnglishStatus  Text \"DSI English: Not Downloaded\"", app.Screen());

        app.Do("click dsiEnglishButton");
        string screen = BatteryTests.Until(app, "DSI English: Available");
        // Downloading English leaves Spanish undownloaded.
        Assert.Contains("DSI Spanish: Not Downloaded", screen);
        Assert.Equal(6, Directory.GetFiles(Path.Combine(app.DataPath, "Modules", "DSI", "DSI English Audio"), "DSI_*.wav").Length);

        // The noise: 0.25 s of 48 kHz 32-bit samples, the header skipped
        app.Do("click audioAssessmentButton");
        BatteryTests.Until(app, "Audio Assessment Noise: Available");
        UnityEngine.AudioClip noise = AudioAssessmentLibrary.GetAudioAssessmentStimuli();
        float[] samples = new float[noise.samples];
        noise.GetData(samples, 0);
        // 0.25 s at 48 kHz is 12000 samples.
        Assert.Equal(12000, samples.Length);
        // The RMS must lie between 0.02 and 0.5, so the decoded noise is neither silent nor near
        // full scale.
        Assert.InRange(Math.Sqrt(samples.Average(s => s * s)), 0.02, 0.5);
    }

    [Fact]
    public void TrialBagDrawsEveryPairWithoutRepeatsAndScoringNeedsEveryTarget()
    {
        using App app = new App();
        // WriteSentences also resets the module folder, so the stimulus reads these six files.
        WriteSentences(app);
        DichoticSentencesStimulus stimulus = new DichoticSentencesStimulus();
        DichoticSentencesRenderer both = (DichoticSentencesRenderer)stimulus.ConstructSound();
        List<int[]> trials = new List<int[]>();
        for (int i = 0; i < 31; i++)
        {
            // Each BuildStream draws a new trial; GetTargets gives its sentence indices, one per
            // included track.
            both.BuildStream();
            trials.Add(both.GetTargets().ToArray());
        }
        // Both tracks: the 30 pairs of different sentences, each once, then the bag refills
        Assert.Equal(30, trials.Take(30).Select(t => (t[0], t[1])).Where(t => t.Item1 != t.Item2).Distinct().Count());
        // While enough pairs are left, neither side repeats its last sentence
        Assert.All(Enumerable.Range(1, 21), k => Assert.True(trials[k][0] != trials[k - 1][0] && trials[k][1] != trials[k - 1][1]));

        int[] targets = trials[30];
        int other = Enumerable.Range(0, 6).First(s => !targets.Contains(s));
        // A response matches when it holds every target in any order, extras allowed; missing a
        // target fails it.
        Assert.True(both.VerifyTargets(targets.Reverse()));
        Assert.True(both.VerifyTargets(targets.Append(other)));
        Assert.False(both.VerifyTargets(new[] { targets[0], other }));

        // One track: one target, all six before a repeat, never twice in a row
        ((DichoticTrack)stimulus.TrackBProperties).IncludeTrack = false;
        DichoticSentencesRenderer single = (DichoticSentencesRenderer)stimulus.ConstructSound();
        List<int> singles = new List<int>();
        for (int i = 0; i < 7; i++)
        {
            single.BuildStream();
            singles.Add(single.GetTargets().Single());
        }
        Assert.Equal(Enumerable.Range(0, 6), singles.Take(6).OrderBy(s => s));
        Assert.NotEqual(singles[5], singles[6]);
    }

    /// <summary>Holds a target track, as the spatial-release stimuli do.</summary>
    private class TrackStimulus : StimulusBase
    {
        public TargetCRMTrack Track { get; set; } = new TargetCRMTrack();

        /// <summary>
        /// No sound is built; only the track's randomizers are under test.
        /// </summary>
        public override SoundBase ConstructSound() => null;
    }

    /// <summary>Draws 0, 1, 2, ... across all groups: each new pick differs from the last.</summary>
    private class CountingRandom : Random
    {
        /// <summary>
        /// Static, so the count runs on across every CountingRandom instance and each randomizer's
        /// next draw differs from its last.
        /// </summary>
        private static int draws;

        /// <summary>
        /// With maxValue 4 the draws run 0, 1, 2, 3, 0, …, so consecutive picks differ whenever
        /// maxValue is over 1.
        /// </summary>
        public override int Next(int maxValue) => draws++ % maxValue;
    }

    [Fact]
    public void TalkerAndCallsignArePickedPerTheirGenerationPhase()
    {
        (Talker, Callsign) Pick(StimulusCollection c) => (((ICommonTargetTrack)((TrackStimulus)c.Stimuli[0]).Track).GetTalker(),
            ((ICommonTargetTrack)((TrackStimulus)c.Stimuli[0]).Track).GetCallsign());
        StimulusCollection Collection(GenerationPhase talker, GenerationPhase callsign)
        {
            TrackStimulus stimulus = new TrackStimulus();
            stimulus.Track.TalkerSelection = new CustomRandomTalker { GenerationFrequency = talker };
            stimulus.Track.CallsignSelection = new RandomCallsign { GenerationFrequency = callsign, ExcludePrevious = true };
            StimulusCollection collection = new StimulusCollection { Stimuli = new List<StimulusBase> { stimulus } };
            // Every randomizer in the collection gets its own CountingRandom, all sharing the
            // static count.
            collection.InitializeAllRandomizers(() => new CountingRandom());
            // Initiating EvaluateOperators once makes the first Block picks.
            collection.InitiatePhase(GenerationPhase.EvaluateOperators);
            return collection;
        }

        // Block: both picked at the start and for each new stimulus set, kept through each build
        StimulusCollection block = Collection(GenerationPhase.Block, GenerationPhase.Block);
        var start = Pick(block);
        Assert.NotEqual(Talker.MAX, start.Item1);
        Assert.NotEqual(Callsign.MAX, start.Item2);
        block.InitiatePhase(GenerationPhase.PerformFilters);
        Assert.Equal(start, Pick(block));
        // GenerateNewStimuli starts a new stimulus set, so both Block picks are drawn again and
        // CountingRandom makes them differ.
        block.InitiatePhase(GenerationPhase.GenerateNewStimuli);
        var next = Pick(block);
        Assert.NotEqual(start.Item1, next.Item1);
        Assert.NotEqual(start.Item2, next.Item2);

        // Iteration talker: picked for each build; a trial callsign only for each trial
        StimulusCollection iteration = Collection(GenerationPhase.Iteration, GenerationPhase.Trial);
        iteration.InitiatePhase(GenerationPhase.PerformFilters);
        var built = Pick(iteration);
        iteration.InitiatePhase(GenerationPhase.GenerateNewStimuli);
        // A new stimulus set alone redraws neither the Iteration talker nor the Trial callsign.
        Assert.Equal(built, Pick(iteration));
        iteration.InitiatePhase(GenerationPhase.PerformFilters);
        Assert.NotEqual(built.Item1, Pick(iteration).Item1);
        // The next build redraws the talker but keeps the Trial callsign.
        Assert.Equal(built.Item2, Pick(iteration).Item2);
        iteration.InitiatePhase(GenerationPhase.Trial);
        // Only the Trial phase redraws the callsign.
        Assert.NotEqual(built.Item2, Pick(iteration).Item2);

        // Trial talker: drawn again at every request
        StimulusCollection trial = Collection(GenerationPhase.Trial, GenerationPhase.Block);
        // Two requests with no phase change in between already give different talkers.
        Assert.NotEqual(Pick(trial).Item1, Pick(trial).Item1);
    }
}
