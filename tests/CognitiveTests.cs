/*
 * Drives matrix reasoning, Corsi blocks and ambient-noise monitoring through a scripted App, then
 * checks the screen text and the JSON logs each stage leaves behind. It also unit-checks the Corsi
 * correctness checker and the noise-monitor bands directly. Battery builds a battery of
 * single-quoted stage JSON and writes one white-noise WAV per requested level. It points
 * MICROPHONE_WAV at those files as a comma-separated list before Start, then begins the battery.
 * Run replays UI commands in order, Watch and Cues turn printed Corsi cue lines into clicks, and
 * Log reads the Log array of the single log file with a given prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cognitive.CorsiBlocks;
using LightJson;
using Stimuli;
using Xunit;

/// <summary>Matrix reasoning, Corsi blocks, ambient-noise monitoring.</summary>
public class CognitiveTests : IDisposable
{
    /// <summary>
    /// One frequency-range band whose threshold warning fires above -40 dB; every ambient stage
    /// below shares it.
    /// </summary>
    const string Bands = "'MonitorBands':[{'Type':'FrequencyRange','WarningBehavior':{'Type':'ThresholdWarning','Threshold':-40}}]";
    /// <summary>
    /// Amplitudes as fractions of full scale for Noise; the tests below rely on Quiet passing the
    /// -40 threshold while both Medium and Loud fail it.
    /// </summary>
    const double Quiet = 0.0005, Medium = 0.05, Loud = 0.3;

    /// <summary>Begins a battery of the stages (' for "); each level is one recording.</summary>
    static App Battery(string stages, params double[] recordings)
    {
        // The stage JSON uses ' in place of " so it can sit unescaped in C# strings, and is
        // converted before the battery named Main is prepared.
        App app = BatteryTests.Prepare("\"Main\"", ("Main", stages.Replace('\'', '"')));
        // The files are listed in the order the levels are given, mic0.wav first, and the variable
        // is set before Start so the app sees them.
        Environment.SetEnvironmentVariable("MICROPHONE_WAV",   // none: no microphone
            string.Join(",", recordings.Select((level, i) => Noise(Path.Combine(app.DataPath, $"mic{i}.wav"), level))));
        BatteryTests.Begin(app.Start());
        return app;
    }

    /// <summary>
    /// Outputs are discarded; tests read the screen afterwards.
    /// </summary>
    static void Run(App app, params string[] commands) => Array.ForEach(commands, c => app.Do(c));

    /// <summary>One second of white noise.</summary>
    static string Noise(string path, double amplitude)
    {
        // A fixed seed gives every file the same noise pattern, so a recording's measured power
        // depends only on its amplitude.
        Random random = new Random(1);
        // 44100 samples at the 44.1 kHz rate Wav writes make one second; each sample is uniform
        // within ±amplitude of full scale, so Loud stays within ±9830.
        return DichoticTests.Wav(path, Enumerable.Range(0, 44100).Select(_ => (short)(32767 * amplitude * (2 * random.NextDouble() - 1))));
    }

    /// <summary>
    /// ReadLog uses Single, so exactly one log file with this prefix must exist.
    /// </summary>
    static JsonArray Log(App app, string prefix) => DichoticTests.ReadLog(app, prefix)["Log"].AsJsonArray;

    /// <summary>
    /// xUnit disposes the test class after each test, so one test's microphone files never carry
    /// over into the next.
    /// </summary>
    public void Dispose() => Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);

    [Fact]
    public void MatrixRunsPracticeRemedialPracticeAndTimedAssessmentToTheStats()
    {
        using App app = Battery("{'Type':'MatrixReasoning','ShowTutorial':false,'TutorialAllowedErrors':0,'PracticeTrials':'1','Trials':'1-3'}");
        // Practice problem 1 answers 2 (Row1/Image10): choice 0 is wrong.
        Run(app, "click continueButton", "wait 1.1", "click continueButton", "click responsePanel/Row0/Image00", "click nextButton");
        string feedback = app.Screen();
        Assert.Contains("The correct answer is marked with a green square", feedback);
        // The screen dump exposes the green square only as the colour of the correct choice's
        // button.
        Assert.Contains("Row1/Image10  Button \"\" color=#00CC00", feedback);
        // One error, more than allowed: the remedial set, whose problem 1 answers 6 (Row3/Image30).
        app.Do("click nextButton");
        Assert.Contains("Looks like there were a few errors", app.Screen());
        Run(app, "wait 1.1", "click continueButton", "click responsePanel/Row3/Image30", "click nextButton");
        Assert.Contains("T2.001.png", app.Screen());
        // Problem 1 answers 5 (Row2/Image21): a hit; problem 2 answers 2: a miss; problem 3 unanswered.
        Run(app, "click nextButton", "wait 1.1", "click continueButton", "click responsePanel/Row2/Image21", "click nextButton",
            "click responsePanel/Row0/Image00", "click nextButton", "click previousButton");
        // Going back shows problem 2's earlier choice still highlighted, so answers persist across
        // Previous and Next.
        Assert.Contains("Row0/Image00  Button \"\" color=#1294D9", app.Screen());
        Run(app, "click nextButton", "click nextButton", "click buttonA");   // the last Next asks to submit
        // Problem 3 was visited but never answered, so it counts as No Response rather than a
        // miss; the \\n pairs are escaped newlines in the dump.
        Assert.Contains("Hits: 1\\n\\nMisses: 1\\nNo Response: 1", app.Screen());
        app.Do("click continueButton");
        Assert.Contains("Session Completed", app.Screen());

        JsonValue entry = Assert.Single(Log(app, "Battery")), data = entry["Data"];
        Assert.Equal(("MatrixReasoning", "MSetA.txt", 1, 1, 1), ((string)entry["Name"], (string)data["ProblemSet"], (int)data["Hits"], (int)data["Misses"], (int)data["NoResponses"]));
        JsonArray actions = Log(app, "MatrixReasoningLog");
        // The counts equal the logged clicks of each part: six in practice (two choices, four
        // Next) and eight in the timed part (two choices, four Next, one Previous, the submit).
        Assert.Equal((6, 8), (actions.Count(a => (string)a["Stage"] == "Practice"), actions.Count(a => (string)a["Stage"] == "Assessment")));
    }

    [Fact]
    public void MatrixWithoutTutorialAndPracticeStartsTheTestWhoseTimerSubmits()
    {
        using App app = Battery("{'Type':'MatrixReasoning','ShowTutorial':false,'ShowPractice':false,'Trials':'1-2','AssessmentTime':2}");
        app.Do("click continueButton");
        // With tutorial and practice both off, the first Continue leads straight to the test
        // instructions, which state the problem count taken from Trials '1-2'.
        Assert.Contains("to solve 2 problems", app.Screen());
        // A second tap on a choice clears it.
        Run(app, "wait 1.1", "click continueButton", "click responsePanel/Row2/Image21", "click responsePanel/Row2/Image21");
        // AssessmentTime 2 lets the timer end the test without a submit click, and the cleared
        // choice leaves both problems as No Response.
        Assert.Contains("Hits: 0\\n\\nMisses: 0\\nNo Response: 2", app.ScreenWith("Congratulations"));
    }

    [Fact]
    public void MatrixPicturesAreExtractedOncePerVersion()
    {
        // Version 9 counts as already current, so the planted stale picture must survive; version
        // 8 must trigger an extraction that overwrites it.
        foreach (int version in new[] { 9, 8 })
        {
            using App app = BatteryTests.Prepare("");
            BatteryTests.Write(app, "GlobalData.json", $"{{\"MRVersion\":{version}}}");
            BatteryTests.Write(app, "Modules/MatrixReasoning/A.001.png", "old");
            app.Start();
            // A worker unpacks the archive after the first frame; the version is stored once it is done.
            if (version == 8) app.WaitFor(() => BGC.Users.PlayerData.GlobalData.GetInt("MRVersion", 0) == 9);
            Assert.Equal(version == 9, File.ReadAllText(Path.Combine(app.DataPath, "Modules/MatrixReasoning/A.001.png")) == "old");
        }
    }

    /// <summary>
    /// Matches every 'Corsi cue n/m: BlockK' line in order of appearance and turns each block name
    /// into a click; the pattern takes only one digit after Block.
    /// </summary>
    static string[] Cues(string output) => Regex.Matches(output, @"Corsi cue \d+/\d+: (Block\d)").Select(m => "click " + m.Groups[1].Value).ToArray();

    /// <summary>Runs the command that starts a trial; returns a click on each block cued, in order.</summary>
    static string[] Watch(App app, string command)
    {
        string output = app.Do(command);
        // The command's own output is kept and each polled screen is appended, so cues printed
        // before the prompt appears are not lost.
        app.WaitFor(() => (output += app.Screen()).Contains("Tap the blocks"));
        return Cues(output);
    }

    [Fact]
    public void CorsiCuesBlocksGrowsTheSpanAndSortsTheDistractorByDrag()
    {
        using App app = Battery("{'Type':'CorsiBlocks','StartingSpan':2,'AllowedFailures':1,'CueDisplayTime':0.8,'InterCueInterval':0.05,'Distractor':true}");
        // The cues printed by the click and by the first screen together give the span-2 sequence.
        string screen = app.Do("click startButton") + app.Screen();
        string[] cues = Cues(screen);
        Assert.Equal(2, cues.Length);
        // Slicing from index 6 drops 'click ' to leave the block name; the second cued block is
        // lit in #00FF00 on this screen.
        Assert.Contains($"{cues[1][6..]}  Button \"\" color=#00FF00", screen);
        app.WaitFor(() => app.Screen().Contains("Tap the blocks"));
        Run(app, cues);
        // Done ends the response and shows the distractor, whose text names the animal; dragging
        // the stimulus to its matching house answers it correctly.
        string animal = app.Do("click doneButton");
        // A correct trial and a correct distractor raise the span to 3 for this trial.
        cues = Watch(app, "drag Stimulus " + (animal.Contains("Dog") ? "DogHouse" : "MonkeyHouse"));
        Assert.Equal(3, cues.Length);
        // The reversed taps make this trial wrong, and the opposite house below makes the
        // distractor wrong; with AllowedFailures 1 the test ends there.
        Run(app, cues.Reverse().ToArray());
        animal = app.Do("click doneButton");
        app.Do("drag Stimulus " + (animal.Contains("Dog") ? "MonkeyHouse" : "DogHouse"));
        Assert.Contains("Finished! Longest sequence: 2", app.Screen());

        JsonArray log = Log(app, "CorsiBlocksLog");
        Assert.Equal("Trial Distractor Trial Distractor", string.Join(" ", log.Select(e => (string)e["Event"])));
        Assert.Equal(new[] { true, true, false, false }, log.Select(e => (bool)e["Correct"]));
        Assert.Equal((1, 2), ((int)log[2]["ForwardCorrect"], (int)log[2]["BackwardCorrect"]));
        JsonValue data = Assert.Single(Log(app, "Battery"))["Data"];
        Assert.Equal((2, 2, 1, 2, 1), ((int)data["Span"], (int)data["Trials"], (int)data["CorrectTrials"], (int)data["Distractors"], (int)data["DistractorsCorrect"]));
    }

    [Fact]
    public void CorsiEndsAfterFailuresInARowAndAnswersTheDistractorByTapWithoutDrag()
    {
        using App app = Battery("{'Type':'CorsiBlocks','StartingSpan':1,'AllowedFailures':2,'CueDisplayTime':0.1,'InterCueInterval':0.05,'Distractor':true,'DragEnabled':false,'UseAnimals':true}");
        // Spans from the log below: the failed first trial keeps span 1, the success raises it to
        // 2, and two failures in a row at span 2 end the test.
        bool[] answers = { false, true, false, false };   // a correct trial resets the failure count
        string[] cues = Watch(app, "click startButton");
        for (int trial = 0; trial < answers.Length; trial++)
        {
            // An empty click list fails the trial; a correct trial replays the cues gathered by
            // the previous Watch.
            Run(app, answers[trial] ? cues : []);
            // The distractor asks for the dog's bone or the monkey's banana, and tapping the
            // matching food answers it correctly.
            string food = app.Do("click doneButton").Contains("Dog") ? "click Bone" : "click Banana";
            app.Do("drag Stimulus DogHouse");   // dragging is off: no answer
            // The last food click ends the test, so its output is only scanned for cues and no
            // prompt is awaited.
            cues = trial < answers.Length - 1 ? Watch(app, food) : Cues(app.Do(food));
        }
        Assert.Contains("Finished! Longest sequence: 1", app.Screen());
        JsonArray log = Log(app, "CorsiBlocksLog");
        Assert.Equal(new[] { 1, 1, 2, 2 }, log.Where(e => (string)e["Event"] == "Trial").Select(e => (int)e["Span"]));
        Assert.All(log.Where(e => (string)e["Event"] == "Distractor"), e => Assert.True((bool)e["Correct"] && !(bool)e["Drag"]));
    }

    [Fact]
    public void CorrectnessCheckerCountsInPlaceAndOutOfPlaceItems()
    {
        (bool, int, int) Check(int[] target, params int[] input) => CorrectnessChecker.CheckCorrectness([.. target], [.. input]);
        int[] abc = { 1, 2, 3 };
        Assert.Equal((true, 3, 0), Check(abc, 1, 2, 3));
        Assert.Equal((false, 1, 2), Check(abc, 1, 3, 2));
        // A short answer is wrong even when every given item is in place.
        Assert.Equal((false, 2, 0), Check(abc, 1, 2));
        // An extra item past the target adds to neither count but still makes the answer wrong.
        Assert.Equal((false, 2, 0), Check(new[] { 1, 2 }, 1, 2, 3));
        // Against 1,2,3: 2 is in place, 3 is present but out of place, and 9 is absent, giving
        // (false, 1, 1).
        Assert.Equal((false, 1, 1), Check(abc, 3, 2, 9));
    }

    /// <summary>
    /// Three rooms are offered; rooms sets how many get chosen, measurements how many attempts each
    /// room gets, each lasting one second.
    /// </summary>
    static string Ambient(int rooms, int measurements) =>
        $"{{'Type':'AmbientNoiseMonitoring','RoomChoices':'Kitchen, Bedroom, Office','NumberOfRooms':{rooms},'MeasurementsPerRoom':{measurements},'Duration':1,{Bands}}}";

    static string Record(App app)
    {
        // One Continue plus a 0.8 s wait is the step each test treats as consuming one recording.
        Run(app, "click continueButton", "wait 0.8");
        return app.Screen();
    }

    [Fact]
    public void AmbientNoiseRetriesLoudRoomsPassesAQuietOneAndFollowsUpOnce()
    {
        using App app = Battery(Ambient(2, 2) + ",{'Type':'AmbientNoiseFollowup','Duration':1," + Bands + "}", Loud, Loud, Quiet, Quiet);
        app.Do("click RoomEntry(Clone)[3]/button");
        string one = app.Screen();   // Office first: numbered 1, no Continue yet
        Assert.True(one.Contains("[3]/choiceText  Text \"1\"") && !one.Contains("continueButton"), one);
        Run(app, "click RoomEntry(Clone)[1]/button", "click continueButton");   // Office comes first, as numbered
        Assert.Contains("Room 1 (Office) is too noisy.\\nPlease reduce the noise", Record(app));
        // The second loud attempt uses up Office's two measurements, so the stage moves on to
        // Kitchen.
        Assert.Contains("Please go to room 2: Kitchen", Record(app));
        Assert.Contains("This room is quiet enough", Record(app));
        app.Do("click continueButton");   // the follow-up
        Assert.Contains("Session Completed", Record(app));

        JsonArray entries = Log(app, "Battery");
        Assert.Equal("AmbientNoiseMonitoring AmbientNoiseFollowup", string.Join(" ", entries.Select(e => (string)e["Name"])));
        // Both logged powers come from Quiet recordings, far below the -40 threshold.
        Assert.All(entries, e => Assert.True(e["Data"]["BandInfo"][0]["Power"].AsNumber < -60));
        // Two spectral-density files are expected, as many as the logged stages.
        Assert.Equal(2, Directory.GetFiles(app.DataPath, "PowerSpectalDensity*", SearchOption.AllDirectories).Length);
    }

    [Theory]
    [InlineData(Medium, Loud, "Please go back to room 1 (Kitchen), the quietest one")]
    [InlineData(Loud, Medium, "This room is the quietest one; please stay here")]
    public void AmbientNoiseWhenAllRoomsFailPicksTheQuietest(double first, double second, string message)
    {
        using App app = Battery(Ambient(2, 1), first, second);
        // Kitchen is chosen first and Bedroom second, so the first recording is Kitchen's.
        Run(app, "click RoomEntry(Clone)[1]/button", "click RoomEntry(Clone)[2]/button", "click continueButton");
        // The first recording fails room 1 and moves on; the second fails room 2, so the stage
        // must pick the quieter of the two rooms.
        Record(app);
        Assert.Contains(message, Record(app));
        app.Do("click continueButton");
        // The logged power is the Medium recording's, as the quieter room, and it lies in
        // -40..-30.
        Assert.InRange(Assert.Single(Log(app, "Battery"))["Data"]["BandInfo"][0]["Power"].AsNumber, -40, -30);
    }

    [Fact]
    public void AmbientNoiseWithoutMicrophoneAbortsTheBattery()
    {
        using App app = Battery(Ambient(2, 1));
        // With no levels MICROPHONE_WAV is empty, so the stage reports the microphone error at
        // once.
        Assert.Contains("Microphone Error", app.Screen());
        app.Do("click buttonA");
        // Acknowledging the error leaves the stage's scene altogether instead of going on to the
        // rooms.
        Assert.DoesNotContain("PodAmbientNoiseMonitoringScene", app.Screen());
    }

    [Fact]
    public void BandsSumTheirBinsAndWarnAboveTheThreshold()
    {
        // Equal bins sum linearly, so n bins at -30 dB give -30 + 10·log10(n).
        double[] psd = Enumerable.Repeat(-30.0, 2048).ToArray();   // bins 10.77 Hz wide
        // The bin frequencies from about 1001 to 1992 Hz (bins 93 to 185) fall inside 1000..2000
        // Hz, 93 bins in all.
        Assert.Equal(-30 + 10 * Math.Log10(93), new FrequencyRangeMonitorBand { LowerFrequency = 1000, UpperFrequency = 2000 }.GetPower(psd, 44100), 6);
        // The octave holds bins 66 to 131, about 711 to 1410 Hz, 66 bins in all.
        Assert.Equal(-30 + 10 * Math.Log10(66), new OctaveMonitorBand { CenterFrequency = 1000 }.GetPower(psd, 44100), 6);   // 707..1414 Hz
        var threshold = new ThresholdWarning { Threshold = -15 };
        // A warning needs a level strictly above the threshold, and a level 1 dB over scores 1.0.
        Assert.Equal((true, false, 1.0), (threshold.IsWarning(-14), threshold.IsWarning(-15), threshold.GetScore(-14)));
    }
}
