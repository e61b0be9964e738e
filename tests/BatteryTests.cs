using System.IO;
using System.Reflection;
using System.Text;
using BGC.Settings;
using Stimuli;
using Xunit;

/// <summary>Protocol and battery run: the Title screen's Begin, the runner's branches, abort, lockdown.</summary>
public class BatteryTests
{
    /// <summary>A stage type the runner has no branch for (found by its class name when loading).</summary>
    private class UnknownStage : BatteryStageInfo { }

    internal static App Prepare(string protocol, params (string name, string json)[] batteries)
    {
        App app = new App("{\"AppServerURL\":\"http://localhost:1\"}");
        Write(app, "Protocols/Default.json", $"{{\"Name\":\"Default\",\"Batteries\":[{protocol}]}}");
        foreach ((string name, string stages) in batteries)
        {
            Write(app, $"Batteries/{name}.json", $"{{\"Name\":\"{name}\",\"Stages\":[{stages}]}}");
        }
        return app;
    }

    internal static void Write(App app, string file, string text)
    {
        string path = Path.Combine(app.DataPath, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    internal static string Instructions(string title) => $"{{\"Type\":\"Instructions\",\"Title\":\"{title}\",\"Text\":\"-\"}}";

    /// <summary>Runs frames until the screen shows the text; every log line printed meanwhile goes to log.</summary>
    internal static string Until(App app, string text, StringBuilder log = null)
    {
        string screen = app.Screen();
        for (int tries = 0; tries < 40 && !screen.Contains(text); tries++)
        {
            log?.Append(screen).Append(app.Do("wait 0.1"));
            screen = app.Screen();
        }
        log?.Append(screen);
        Assert.Contains(text, screen);
        return screen;
    }

    internal static void Begin(App app)
    {
        app.Do("click titleButton");
        app.Do("click beginButton");
    }

    [Fact]
    public void BeginRunsEachBatteryOfTheProtocolThenShowsTheLockdownAndAnotherProtocolStartsAtItsFirst()
    {
        using App app = Prepare("\"Main\",\"Gone\",\"Second\"", ("Main", Instructions("Welcome")), ("Second", Instructions("Second")));
        app.Start();
        StringBuilder log = new StringBuilder();
        log.Append(app.Do("click titleButton"));
        log.Append(app.Do("click beginButton"));
        Until(app, "titleText  Text \"Welcome\"", log);
        log.Append(app.Do("click continueButton"));
        Until(app, "titleText  Text \"Second\"", log);
        Assert.Contains("missing battery \"Gone\"", log.ToString());
        app.Do("click continueButton");
        string end = Until(app, "Session Completed", log);
        Assert.Contains("quitButton  Button \"Quit\"", end);
        Assert.DoesNotContain("continueButton", end);

        // Each protocol keeps its own progress: another one named in the settings starts at its first battery
        Write(app, "Protocols/Other.json", "{\"Name\":\"Other\",\"Batteries\":[\"Second\"]}");
        Write(app, "Settings.json", "{\"AppServerURL\":\"http://localhost:1\",\"Protocol\":\"Other\"}");
        typeof(BaseSettingsMenu).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        app.Start();
        Begin(app);
        Until(app, "titleText  Text \"Second\"");
    }

    [Fact]
    public void RunnerTakesEveryBranchAsTheCodeSays()
    {
        string main = string.Join(",",
            "{\"Type\":\"IncrementProgress\"}",
            "{\"Type\":\"Configuration\",\"BatteryStageConfiguration\":{\"Type\":\"ProgressConfiguration\",\"CurProgressKey\":\"batteryTestProgress\"}}",
            "{\"Type\":\"IncrementProgress\",\"IncrementBy\":0.5}",
            "{\"Type\":\"Script\",\"Script\":\"count = 0\"}",
            "{\"Type\":\"ConditionalSubBattery\",\"BatteryName\":\"Loop\",\"Condition\":\"count < 2\",\"LoopBattery\":true}",
            "{\"Type\":\"ConditionalSubBattery\",\"BatteryName\":\"Check\",\"Condition\":\"batteryTestProgress == 0.5 && count == 2\"}",
            "{\"Type\":\"HubBattery\",\"BatteryName\":\"Hub\"}",
            "{\"Type\":\"UnknownStage\"}",
            "{\"Type\":\"SubBattery\",\"BatteryName\":\"Nope\"}",
            "{\"Type\":\"Script\",\"Script\":\"count = = 3\"}",
            "{\"Type\":\"Break\",\"BreakText\":\"Well done\",\"Duration\":1,\"AutomaticallyEnd\":true}",
            Instructions("End"));
        using App app = Prepare("\"Main\"", ("Main", main),
            ("Loop", "{\"Type\":\"Script\",\"Script\":\"count = count + 1\"}," + Instructions("Pass")),
            ("Check", Instructions("Checked")),
            ("Hub", string.Join(",", Instructions("Hub0"), Instructions("Hub1"), Instructions("Hub2"), Instructions("Hub3"))));
        app.Start();
        StringBuilder log = new StringBuilder();
        app.Do("click titleButton");
        log.Append(app.Do("click beginButton"));

        // Progress before any configuration is only logged; the loop runs its battery while count < 2
        Until(app, "titleText  Text \"Pass\"", log);
        Assert.Contains("no progress configuration is present", log.ToString());
        app.Do("click continueButton");
        Until(app, "titleText  Text \"Pass\"", log);
        app.Do("click continueButton");
        // The configured progress was incremented from 0 and the loop ran twice
        Until(app, "titleText  Text \"Checked\"", log);
        app.Do("click continueButton");

        // The hub has a button for each of its stages, runs the one picked, then offers the rest, and ends when all have run
        foreach (int stage in new[] { 3, 0, 1, 2 })
        {
            string hub = Until(app, "stageButtons3  Button \"Instructions\"", log);
            Assert.Equal(stage != 3, hub.Contains("stageButtons3  Button \"Instructions\"  (disabled)"));
            app.Do($"click stageButtons{stage}");
            Until(app, $"titleText  Text \"Hub{stage}\"", log);
            log.Append(app.Do("click continueButton"));
        }

        // Unknown stage logged and skipped; a missing battery and a script error each show an error break
        Until(app, "Missing SubBattery: Nope", log);
        Assert.Contains("Unimplemented BatteryStageInfo Support", log.ToString());
        app.Do("click skipButton");
        Until(app, "Script Runtime Error: Battery stage \"Script\"", log);
        app.Do("click skipButton");
        Assert.DoesNotContain("skipButton", Until(app, "breakText  Text \"Well done\"", log));
        // The break ends by itself after its duration
        Until(app, "titleText  Text \"End\"", log);
    }

    [Fact]
    public void QuitOnATaskAsksThenAbortsBackToTheTitleScreen()
    {
        using App app = Prepare("\"Main\",\"Second\"",
            ("Main", "{\"Type\":\"SubBattery\",\"BatteryName\":\"Inner\"}," + Instructions("Never")),
            ("Inner", "{\"Type\":\"SharedAssessment\",\"AssessmentName\":\"DSI English\"}"),
            ("Second", Instructions("Second")));
        DichoticTests.WriteAssessment(app, 5);
        DichoticTests.WriteSentences(app);
        app.Start();
        Begin(app);
        Until(app, "DichoticSentencesTaskScene/quitButton");

        app.Do("click quitButton");
        Assert.Contains("Are you sure you want to quit the current battery?", app.Screen());
        app.Do("click buttonB");
        Assert.Contains("DichoticSentencesTaskScene/quitButton", app.Screen());

        app.Do("click quitButton");
        app.Do("click buttonA");
        string title = Until(app, "TitleScene/beginButton");
        Assert.DoesNotContain("DichoticSentencesTaskScene", title);

        // The aborted battery counts as run: Begin goes on with the next one
        app.Do("click beginButton");
        Until(app, "titleText  Text \"Second\"");
    }
}
