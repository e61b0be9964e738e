using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Cognitive.CorsiBlocks;
using LightJson;
using LightJson.Serialization;
using Stimuli;
using UnityEngine;
using Xunit;

/// <summary>J6 matrix reasoning, J7 Corsi blocks, J8 ambient-noise monitoring.</summary>
public class CognitiveTests : IDisposable
{
    const string Bands = "\"MonitorBands\":[{\"Type\":\"FrequencyRange\",\"LowerFrequency\":125,\"UpperFrequency\":8000,\"WarningBehavior\":{\"Type\":\"ThresholdWarning\",\"Threshold\":-40}}]";
    const double Quiet = 0.0005, Medium = 0.05, Loud = 0.3;

    /// <summary>Starts a battery of the given stages from the Title screen; each level is one recording.</summary>
    static App Battery(string stages, params double[] recordings)
    {
        App app = new App("{\"AppServerURL\":\"http://localhost:1\"}");
        Write(app, "Protocols/Default.json", "{\"Name\":\"Default\",\"Batteries\":[\"Main\"]}");
        Write(app, "Batteries/Main.json", "{\"Name\":\"Main\",\"Stages\":[" + stages + "]}");
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", recordings.Length == 0 ? null :
            string.Join(",", recordings.Select((level, i) => Noise(Path.Combine(app.DataPath, $"mic{i}.wav"), level))));
        // The process keeps the microphone's file index and the battery log of earlier runs.
        typeof(Microphone).GetField("next", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, 0);
        typeof(LogManager).GetField("batteryLog", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
        app.Start().Do("click titleButton");
        app.Do("click beginButton");
        return app;
    }

    static void Write(App app, string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(app.DataPath, file)));
        File.WriteAllText(Path.Combine(app.DataPath, file), text);
    }

    /// <summary>One second of 44.1 kHz 16-bit white noise of the given peak amplitude.</summary>
    static string Noise(string path, double amplitude)
    {
        Random random = new Random(1);
        using BinaryWriter w = new BinaryWriter(File.Create(path));
        w.Write("RIFF"u8); w.Write(36 + 88200); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(88200);
        for (int i = 0; i < 44100; i++)
            w.Write((short)(32767 * amplitude * (2 * random.NextDouble() - 1)));
        return path;
    }

    /// <summary>The entries of every log file whose name starts with prefix.</summary>
    static List<JsonObject> Log(App app, string prefix) =>
        Directory.GetFiles(Path.Combine(app.DataPath, "Users", "Default", "Logs"), prefix + "*.json")
            .SelectMany(f => JsonReader.ParseFile(f)["Log"].AsJsonArray.Select(e => e.AsJsonObject)).ToList();

    public void Dispose() => Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);

    // ---------- J6 matrix reasoning ----------

    [Fact]
    public void MatrixRunsPracticeAndTimedAssessmentToTheStats()
    {
        using App app = Battery("{\"Type\":\"MatrixReasoning\",\"ShowTutorial\":false,\"PracticeTrials\":\"1\",\"Trials\":\"1-3\"}");
        app.Do("click continueButton");
        app.Do("wait 1.1");
        app.Do("click continueButton");
        app.Do("click responsePanel/Row0/Image00");   // practice 1 answers 2: choice 0 is wrong
        app.Do("click nextButton");
        string feedback = app.Screen();
        Assert.Contains("The correct answer is marked with a green square", feedback);
        Assert.Contains("Row1/Image10  Button \"\" color=#00CC00", feedback);
        app.Do("click nextButton");
        app.Do("wait 1.1");
        app.Do("click continueButton");
        app.Do("click responsePanel/Row2/Image21");   // problem 1 answers 5: hit
        app.Do("click nextButton");
        app.Do("click responsePanel/Row0/Image00");   // problem 2 answers 2: miss
        app.Do("click nextButton");
        app.Do("click previousButton");
        Assert.Contains("Row0/Image00  Button \"\" color=#1294D9", app.Screen());
        app.Do("click nextButton");
        app.Do("click nextButton");                   // problem 3 unanswered; the last Next asks to submit
        app.Do("click buttonA");
        Assert.Contains("Hits: 1\\n\\nMisses: 1\\nNo Response: 1", app.Screen());
        app.Do("click continueButton");
        Assert.Contains("Session Completed", app.Screen());

        JsonObject entry = Assert.Single(Log(app, "Battery"));
        Assert.Equal("MatrixReasoning", (string)entry["Name"]);
        Assert.Equal("MSetA.txt", (string)entry["Data"]["ProblemSet"]);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "Hits", "Misses", "NoResponses" }.Select(k => (int)entry["Data"][k]));
        List<JsonObject> actions = Log(app, "MatrixReasoningLog");
        Assert.Equal(3, actions.Count(a => (string)a["Stage"] == "Practice"));
        Assert.Equal(8, actions.Count(a => (string)a["Stage"] == "Assessment"));
    }

    [Fact]
    public void MatrixWithoutPracticeGoesFromTheTutorialToTheTest()
    {
        using App app = Battery("{\"Type\":\"MatrixReasoning\",\"ShowPractice\":false,\"Trials\":\"1-2\"}");
        for (int page = 0; page < 5; page++)
        {
            Assert.DoesNotContain("real test", app.Screen());
            app.Do("click continueButton");
        }
        Assert.Contains("You will now do the real test", app.Screen());
    }

    [Fact]
    public void MatrixRepeatsPracticeWithTheRemedialSetAfterTooManyErrors()
    {
        using App app = Battery("{\"Type\":\"MatrixReasoning\",\"ShowTutorial\":false,\"TutorialAllowedErrors\":0,\"PracticeTrials\":\"1\"}");
        app.Do("click continueButton");
        app.Do("wait 1.1");
        app.Do("click continueButton");
        Assert.Contains("T1.001.png", app.Screen());
        app.Do("click nextButton");                   // no answer: one error, more than allowed
        app.Do("click nextButton");
        Assert.Contains("Looks like there were a few errors", app.Screen());
        app.Do("wait 1.1");
        app.Do("click continueButton");
        Assert.Contains("T2.001.png", app.Screen());
    }

    [Fact]
    public void MatrixWithoutTutorialAndPracticeStartsTheTestWhoseTimerSubmits()
    {
        using App app = Battery("{\"Type\":\"MatrixReasoning\",\"ShowTutorial\":false,\"ShowPractice\":false,\"Trials\":\"1-2\",\"AssessmentTime\":2}");
        app.Do("click continueButton");
        Assert.Contains("to solve 2 problems", app.Screen());
        app.Do("wait 1.1");
        app.Do("click continueButton");
        app.Do("click responsePanel/Row2/Image21");
        app.Do("click responsePanel/Row2/Image21");   // a second tap clears the choice
        Assert.Contains("Hits: 0\\n\\nMisses: 0\\nNo Response: 2", app.ScreenWith("Congratulations"));
    }

    [Fact]
    public void MatrixPicturesAreExtractedOncePerVersion()
    {
        foreach (int version in new[] { 9, 8 })
        {
            using App app = new App("{\"AppServerURL\":\"http://localhost:1\"}");
            Write(app, "GlobalData.json", $"{{\"MRVersion\":{version}}}");
            Write(app, "Modules/MatrixReasoning/A.001.png", "old");
            app.Start();
            string picture = File.ReadAllText(Path.Combine(app.DataPath, "Modules/MatrixReasoning/A.001.png"));
            Assert.Equal(version == 9, picture == "old");
        }
    }

    // ---------- J7 Corsi blocks ----------

    static List<string> Cues(string output) => Regex.Matches(output, @"Corsi cue \d+/\d+: (Block\d)").Select(m => m.Groups[1].Value).ToList();

    /// <summary>Starts or awaits the next trial; returns the blocks cued, in order.</summary>
    static List<string> Watch(App app, string command)
    {
        string output = app.Do(command);
        app.WaitFor(() => (output += app.Screen()).Contains("Tap the blocks"));
        return Cues(output);
    }

    [Fact]
    public void CorsiCuesBlocksGrowsTheSpanAndSortsTheDistractorByDrag()
    {
        using App app = Battery("{\"Type\":\"CorsiBlocks\",\"StartingSpan\":2,\"AllowedFailures\":1,\"CueDisplayTime\":0.8,\"InterCueInterval\":0.05,\"Distractor\":true,\"DragEnabled\":true}");
        string output = app.Do("click startButton");
        string screen = app.Screen();
        List<string> cues = Cues(output + screen);
        Assert.Equal(2, cues.Count);
        Assert.Contains($"{cues[1]}  Button \"\" color=#00FF00", screen);
        app.WaitFor(() => app.Screen().Contains("Tap the blocks"));
        foreach (string block in cues)
            app.Do("click " + block);
        string distractor = app.Do("click doneButton");
        Assert.Contains("Drag the animal to its house", app.Screen());
        List<string> longer = Watch(app, "drag Stimulus " + (distractor.Contains("Dog") ? "DogHouse" : "MonkeyHouse"));
        Assert.Equal(3, longer.Count);
        foreach (string block in Enumerable.Reverse(longer))
            app.Do("click " + block);
        distractor = app.Do("click doneButton");
        app.Do("drag Stimulus " + (distractor.Contains("Dog") ? "MonkeyHouse" : "DogHouse"));
        Assert.Contains("Finished! Longest sequence: 2", app.Screen());
        app.Do("click startButton");
        Assert.Contains("Session Completed", app.Screen());

        List<JsonObject> log = Log(app, "CorsiBlocksLog");
        Assert.Equal(new[] { "Trial", "Distractor", "Trial", "Distractor" }, log.Select(e => (string)e["Event"]));
        Assert.Equal(new[] { true, false }, log.Where(e => (string)e["Event"] == "Trial").Select(e => (bool)e["Correct"]));
        Assert.Equal(new[] { 1, 2 }, new[] { "ForwardCorrect", "BackwardCorrect" }.Select(k => (int)log[2][k]));
        Assert.Equal(new[] { true, false }, log.Where(e => (string)e["Event"] == "Distractor").Select(e => (bool)e["Correct"]));
        JsonValue summary = Assert.Single(Log(app, "Battery"))["Data"];
        Assert.Equal(new[] { 2, 2, 1, 2, 1 }, new[] { "Span", "Trials", "CorrectTrials", "Distractors", "DistractorsCorrect" }.Select(k => (int)summary[k]));
    }

    [Fact]
    public void CorsiEndsAfterFailuresInARowAndAnswersTheDistractorByTapWithoutDrag()
    {
        using App app = Battery("{\"Type\":\"CorsiBlocks\",\"StartingSpan\":1,\"MaximumSpan\":9,\"AllowedFailures\":2,\"CueDisplayTime\":0.1,\"InterCueInterval\":0.05,\"Distractor\":true,\"DragEnabled\":false,\"UseAnimals\":true}");
        bool[] answers = { false, true, false, false };   // a correct trial resets the failure count
        List<string> cues = Watch(app, "click startButton");
        for (int trial = 0; trial < answers.Length; trial++)
        {
            if (answers[trial])
                cues.ForEach(block => app.Do("click " + block));
            string distractor = app.Do("click doneButton");
            if (trial == 0)
            {
                Assert.Contains("Tap the food this animal eats", app.Screen());
                app.Do("drag Stimulus DogHouse");              // dragging is off: no answer
                Assert.Contains("distractorPanel", app.Screen());
            }
            string food = "click " + (distractor.Contains("Dog") ? "Bone" : "Banana");
            cues = trial < answers.Length - 1 ? Watch(app, food) : Cues(app.Do(food));
        }
        Assert.Contains("Finished! Longest sequence: 1", app.Screen());
        List<JsonObject> log = Log(app, "CorsiBlocksLog");
        Assert.Equal(new[] { 1, 1, 2, 2 }, log.Where(e => (string)e["Event"] == "Trial").Select(e => (int)e["Span"]));
        Assert.All(log.Where(e => (string)e["Event"] == "Distractor"), e => Assert.True((bool)e["Correct"] && !(bool)e["Drag"]));
    }

    [Fact]
    public void CorrectnessCheckerCountsInPlaceAndOutOfPlaceItems()
    {
        (bool, int, int) Check(int[] target, int[] input) => CorrectnessChecker.CheckCorrectness(target.ToList(), input.ToList());
        Assert.Equal((true, 3, 0), Check(new[] { 1, 2, 3 }, new[] { 1, 2, 3 }));
        Assert.Equal((false, 1, 2), Check(new[] { 1, 2, 3 }, new[] { 1, 3, 2 }));
        Assert.Equal((false, 1, 2), Check(new[] { 1, 2, 3 }, new[] { 3, 2, 1 }));
        Assert.Equal((false, 2, 0), Check(new[] { 1, 2, 3 }, new[] { 1, 2 }));
        Assert.Equal((false, 2, 0), Check(new[] { 1, 2 }, new[] { 1, 2, 3 }));
        Assert.Equal((false, 1, 1), Check(new[] { 1, 2, 3 }, new[] { 3, 2, 9 }));
        Assert.Equal((false, 0, 0), Check(new[] { 1, 2 }, new int[0]));
    }

    // ---------- J8 ambient-noise monitoring ----------

    static string Ambient(int rooms, int measurements) =>
        $"{{\"Type\":\"AmbientNoiseMonitoring\",\"RoomChoices\":\"Kitchen, Bedroom, Office\",\"NumberOfRooms\":{rooms},\"MeasurementsPerRoom\":{measurements},\"Duration\":1,{Bands}}}";

    /// <summary>Picks the rooms by their entry numbers (1 Kitchen, 2 Bedroom, 3 Office).</summary>
    static void ChooseRooms(App app, params int[] entries)
    {
        foreach (int entry in entries)
            app.Do($"click RoomEntry(Clone)[{entry}]/button");
        app.Do("click continueButton");
    }

    static string Record(App app)
    {
        app.Do("click continueButton");
        app.Do("wait 0.8");
        return app.Screen();
    }

    [Fact]
    public void AmbientNoiseRetriesLoudRoomsPassesAQuietOneAndFollowsUpOnce()
    {
        using App app = Battery(Ambient(2, 2) + ",{\"Type\":\"AmbientNoiseFollowup\",\"Duration\":1," + Bands + "}", Loud, Loud, Quiet, Quiet);
        app.Do("click RoomEntry(Clone)[3]/button");
        string one = app.Screen();
        Assert.Contains("RoomEntry(Clone)[3]/choiceText  Text \"1\"", one);
        Assert.DoesNotContain("continueButton", one);
        ChooseRooms(app, 1);
        Assert.Contains("Please go to room 1: Kitchen.", app.Screen());
        Assert.Contains("Room 1 (Kitchen) is too noisy.\\nPlease reduce the noise", Record(app));
        Assert.Contains("Please go to room 2: Office", Record(app));
        Assert.Contains("This room is quiet enough", Record(app));
        app.Do("click continueButton");
        Assert.Contains("The noise in the room will be measured again", app.Screen());
        Assert.Contains("Session Completed", Record(app));

        List<JsonObject> entries = Log(app, "Battery");
        Assert.Equal(new[] { "AmbientNoiseMonitoring", "AmbientNoiseFollowup" }, entries.Select(e => (string)e["Name"]));
        Assert.All(entries, e => Assert.True(e["Data"]["BandInfo"][0]["Power"].AsNumber < -60));
        Assert.Equal(2, Directory.GetFiles(Path.Combine(app.DataPath, "Users", "Default", "Logs"), "PowerSpectalDensity*").Length);
    }

    [Theory]
    [InlineData(Medium, Loud, "Please go back to room 1 (Kitchen), the quietest one")]
    [InlineData(Loud, Medium, "This room is the quietest one; please stay here")]
    public void AmbientNoiseWhenAllRoomsFailPicksTheQuietest(double first, double second, string message)
    {
        using App app = Battery(Ambient(2, 1), first, second);
        ChooseRooms(app, 1, 2);
        Record(app);
        Assert.Contains(message, Record(app));
        app.Do("click continueButton");
        double power = Assert.Single(Log(app, "Battery"))["Data"]["BandInfo"][0]["Power"].AsNumber;
        Assert.InRange(power, -40, -30);
    }

    [Fact]
    public void AmbientNoiseWithoutMicrophoneAbortsTheBattery()
    {
        using App app = Battery(Ambient(2, 1));
        Assert.Contains("Microphone Error", app.Screen());
        app.Do("click buttonA");
        Assert.DoesNotContain("PodAmbientNoiseMonitoringScene", app.Screen());
    }

    [Fact]
    public void BandsSumTheirBinsAndWarnAboveTheThreshold()
    {
        double[] psd = Enumerable.Repeat(-30.0, 2048).ToArray();   // 44100 Hz: bins 10.77 Hz wide
        var range = new FrequencyRangeMonitorBand { LowerFrequency = 1000, UpperFrequency = 2000, WarningBehavior = new ThresholdWarning { Threshold = -15 } };
        var octave = new OctaveMonitorBand { CenterFrequency = 1000, WarningBehavior = new NoWarning() };
        Assert.Equal(-30 + 10 * Math.Log10(93), range.GetPower(psd, 44100), 6);   // bins 93..185
        Assert.Equal(-30 + 10 * Math.Log10(66), octave.GetPower(psd, 44100), 6);  // 707..1414 Hz
        Assert.True(range.WarningBehavior.IsWarning(-14));
        Assert.False(range.WarningBehavior.IsWarning(-15));
        Assert.Equal(1, range.WarningBehavior.GetScore(-14), 6);
        Assert.False(octave.WarningBehavior.IsWarning(100));
        Assert.Equal(0, octave.WarningBehavior.GetScore(100));
    }
}
