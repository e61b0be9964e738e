using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using BGC.Audio.Audiometry;
using BGC.Parameters;
using Integrations.SLM;
using LightJson.Serialization;
using Stimuli;
using Stimuli.Pod;
using Stimuli.Dial;
using Xunit;

/// <summary>Pod calibration, sound verification, sound level meter, pod state console, pod stages.</summary>
public class PodTests
{
    private static string Settings(string meter = "http://localhost:1") => J($"{{'AppServerURL':'http://localhost:1','SoundLevelMeterURL':'{meter}'}}");

    private static string J(string json) => json.Replace('\'', '"');

    private static string Line(string screen, string name) => screen.Split('\n').FirstOrDefault(l => l.Contains("/" + name + " ")) ?? "";

    private static string Profile(string date, double left1000) => $"{{'Date':'{date}','PureTone':"
        + $"{{'Left':[[500,70,31],[1000,70,{left1000}]],'Right':[[500,70,30],[1000,70,30]]}},'Broadband':{{'Left':[[0,58,30]],'Right':[[0,58,30]]}}}}";

    /// <summary>The selected profile is 3.5 dB off at PT 1000 Hz left (broadband output 88 dB), the validation 2.5 dB.</summary>
    private static App WithProfiles()
    {
        App app = new App(Settings());
        File.WriteAllText(Path.Combine(app.DataPath, "Calibration.json"), J($"{{'Version':2,'Selected':0,'Profiles':[{Profile("2026-01-02", 33.5)},"
            + $"{Profile("2026-01-01", 30)}],'Validation':{{'Date':'2026-01-03','PureTone':[{{'Frequency':1000,'Levels':[[70,70.5,72.5]]}}]}}}}"));
        return app.Start();
    }

    [Fact]
    public void CalibrationPageKeepsTheRoundedThresholdAndCalibrateEndsAtThePodError()
    {
        using App app = new App(Settings()).Start();
        string screen = app.Screen();
        Assert.Contains("\"n/a\"", Line(screen, "calibrationErrorText"));
        Assert.Contains("(disabled)", Line(screen, "cancelButton"));

        app.Do("type calibrationErrorInputField 1.245");
        Assert.Contains("\"1.25\"", Line(app.Screen(), "calibrationErrorInputField"));
        Assert.Equal(1.25, AudiometricCalibration.GetCalibrationErrorThreshold());

        app.Do("click continueButton");
        Assert.Contains("\"Connect Pod\"", Line(app.Screen(), "instructionsText"));
        app.Do("click continueButton");
        Assert.Contains("Could not find a paired pod.", Line(app.ScreenWith("paired pod"), "instructionsText"));
    }

    [Fact]
    public void CalibrationSummariesListPointsAtOrOverTheThresholdAndCancelAsks()
    {
        using App app = WithProfiles();
        string screen = app.Screen();
        Assert.DoesNotContain("(disabled)", Line(screen, "cancelButton"));
        foreach (string summary in new[] { "calibrationErrorText", "comparisonErrorText", "validationErrorText" })
        {
            Assert.Contains("\"PT 1000Hz\"", Line(screen, summary));
        }

        app.Do("type calibrationErrorInputField 3.5");
        app.Do("type calibrationErrorInputField abc");
        screen = app.Screen();
        Assert.Contains("\"3.5\"", Line(screen, "calibrationErrorInputField"));
        Assert.Contains("\"PT 1000Hz\"", Line(screen, "calibrationErrorText"));
        Assert.Contains("\"None\"", Line(screen, "validationErrorText"));

        app.Do("click viewValidationButton");
        Assert.Contains("PureTone 1000 Hz: 2.5 dB\\n", Line(app.Screen(), "bodyText"));
        app.Do("click backButton");

        app.Do("click continueButton");
        app.Do("click cancelButton");
        Assert.Contains("Cancel Calibration?", app.Screen());
        app.Do("click buttonA");
        Assert.Contains("Calibration cancelled.", Line(app.Screen(), "instructionsText"));
    }

    /// <summary>Plays at a level into its own WAV, stops; the RMS per ear of the sounding part.</summary>
    private static (double left, double right) Play(App app, int level)
    {
        string wav = Path.Combine(app.DataPath, $"out{level}.wav");
        Environment.SetEnvironmentVariable("AUDIO_OUTPUT_WAV", wav);
        try
        {
            app.Do($"slide levelSlider {level}");
            app.Do("click playButton");
            app.Do("wait 0.4");
            Assert.Contains("\"Stop\"", Line(app.Screen(), "playButton"));
            app.Do("click playButton");
            app.Do("wait 0.2");
            Assert.Contains("\"Play\"", Line(app.Screen(), "playButton"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("AUDIO_OUTPUT_WAV", null);
        }
        using FileStream file = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] bytes = new byte[file.Length];
        file.ReadExactly(bytes);
        short[] s = Enumerable.Range(0, (bytes.Length - 44) / 2).Select(i => BitConverter.ToInt16(bytes, 44 + 2 * i)).ToArray();
        int first = Array.FindIndex(s, v => v != 0) & ~1, last = Array.FindLastIndex(s, v => v != 0) | 1;
        double Rms(int c) => Math.Sqrt(Enumerable.Range(0, (last - first + 1) / 2).Average(i => Math.Pow(s[first + 2 * i + c] / 32767.0, 2)));
        return (Rms(0), Rms(1));
    }

    private static double Expected(double level, double output) => Math.Sqrt(0.5) * Math.Pow(10, (level - output) / 20);

    [Fact]
    public void VerificationPagePlaysTheToneAtTheSliderLevel()
    {
        using App app = new App(Settings()).Start();
        app.Do("click soundVerificationTab");
        string screen = app.Screen();
        Assert.Contains("\"Default Profile\"", Line(screen, "calibrationSourceText"));
        Assert.Contains("\"100 dB\"", Line(screen, "recommendedLimitText"));

        Assert.Equal(Expected(70, 100), Play(app, 70).left, 3);
        Assert.Equal(Expected(50, 100), Play(app, 50).right, 4);
    }

    [Fact]
    public void VerificationPageWithAProfileReportsThePodErrorThenPlaysCalibratedPerEar()
    {
        using App app = WithProfiles();
        app.Do("click soundVerificationTab");
        Assert.Contains("Could not find a paired pod.", app.ScreenWith("Pod Error"));
        app.Do("click buttonA");
        string screen = app.Screen();
        Assert.Contains("\"Active Profile\"", Line(screen, "calibrationSourceText"));
        Assert.Contains("\"88 dB\"", Line(screen, "recommendedLimitText"));
        Assert.Contains("\"100 dB\"", Line(screen, "pureToneCeilingText"));

        (double left, double right) = Play(app, 70);
        Assert.Equal(Expected(70, 103.5), left, 3);
        Assert.Equal(Expected(70, 100), right, 3);
        // The profile compensates (not narrowband only): tone from 9000 Hz up.
        Assert.Equal((1, 2), (PodManager.GetDefaultFilterTypeForFrequency(8000), PodManager.GetDefaultFilterTypeForFrequency(12000)));
    }

    [Fact]
    public void GetLevelPrintsTheAverageOfTheMeters250HzReadings()
    {
        using App app = new App(Settings(App.Serve(SoundLevelMeterDevice.Run, "--band", "250=60,62,64"))).Start();
        app.Do("click podStateTab");
        app.Do("click getLevelButton");
        app.Do("wait 4");
        // Five readings, one a second: 60, 62, 64, 60, 62.
        Assert.Contains("\"Freq 250 level: 61.6\\n\"", Line(app.ScreenWith("Freq 250"), "outputWindowB"));
    }

    [Fact]
    public void GetLevelWithTheMeterStoppedGivesNaNAndLogsTheFailure()
    {
        using App app = new App(Settings()).Start();
        app.Do("click podStateTab");
        app.Do("click getLevelButton");
        Assert.Contains("Freq 250 level: NaN", app.ScreenWith("Freq 250"));
        string log = Directory.GetFiles(Path.Combine(app.DataPath, "PodLogs"), "SLM_*.txt").Single();
        Assert.Contains("Connect LoadTemplateCommand Error", File.ReadAllText(log));
    }

    [Fact]
    public async Task MeterBandFitPicksTheNearestBandByRatioAndRefusesABadLogin()
    {
        string meter = new Uri(App.Serve(SoundLevelMeterDevice.Run, "--band", "800=50", "--band", "1000=80")).Authority;
        SoundLevelMeter slm = new SoundLevelMeter(meter, "admin", "PASSWORD_PLACEHOLDER", false);
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a decimal comma: the meter's "1.25 kHz" is still 1250 Hz
        try
        {
            Assert.True(await slm.Connect("Channel1", default));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Contains(1250.0, slm.SupportedFrequencies);
        // By ratio 900 Hz is nearer 1000 (1.11 < 1.125), 850 Hz nearer 800.
        Assert.Equal(80, await slm.GetToneLevelSPL(900, 1, default));
        Assert.Equal(50, await slm.GetToneLevelSPL(850, 1, default));

        Assert.False(await new SoundLevelMeter(meter, "admin", "wrong", false).Connect("Channel1", default));
    }

    [Fact]
    public void PodStatePageDisablesEachSideWithoutAPort()
    {
        using App app = new App(Settings()).Start();
        app.Do("click podStateTab");
        string screen = app.Screen();
        int ports = SerialPort.GetPortNames().Length;
        foreach ((string side, int needed) in new[] { ("A", 1), ("B", 2) })
        {
            Assert.True(ports >= needed || Line(screen, "title" + side).Contains("\"Disabled\"") && Line(screen, "inputWindow" + side).Contains("(disabled)"));
        }
    }

    private const string Pulsed = "{'Type':'PodOscillatorPulsed','PulsePresentTimeMS':250,'StimulusLevel':{'Type':'FixedAudiometricStimulusLevel','Value':50},"
        + "'StimulusTimingAdjustment':{'Type':'StimulustTimingPadded','LeadingPaddingDuration':{'Type':'FixedPaddingDuration','Value':100},"
        + "'TrailingPaddingDuration':{'Type':'FixedPaddingDuration','Value':100},'StimulusDuration':{'Type':'FixedSimpleStimulusDuration','Value':DESIRED}}}";

    private const string Stages = "[{'Type':'PodInitialization'},"
        + "{'Type':'PodDialTask','StageLabel':'Dial Here','StepRange':20,'OscillatorPresentation':" + Pulsed + "},"
        + "{'Type':'PodOpenIntervalTask','StageLabel':'Open Here','ResponseTimeInterval':2500}]";

    [Fact]
    public void PodBatteryReportsThePodUnsupportedAndReachesThePodTaskScreens()
    {
        using App app = new App(Settings());
        foreach ((string file, string json) in new[] { ("Protocols/Default", "{'Name':'Default','Batteries':['Pod']}"), ("Batteries/Pod", "{'Name':'Pod','Stages':" + Stages + "}") })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(app.DataPath, file)));
            File.WriteAllText(Path.Combine(app.DataPath, file + ".json"), J(json.Replace("DESIRED", "1500")));
        }
        app.Start();
        app.Do("click titleButton");
        app.Do("click beginButton");
        string screen = app.ScreenWith("paired pod");
        Assert.Contains("\"Could not find a paired pod.\"", Line(screen, "statusText"));
        app.Do("click continueButton");
        Assert.Contains("\"Dial Here\\n", Line(app.Screen(), "stageText"));
        app.Do("click continueButton");
        Assert.Contains("\"Open Here\\n", Line(app.Screen(), "stageText"));
    }

    [Fact]
    public void PodStageConfigsLoadDisplayCloneAndPadTheirDurations()
    {
        BatteryStageInfo[] stages = JsonReader.Parse(J(Stages.Replace("DESIRED", "1500"))).AsJsonArray
            .Select(s => PropertySerializer.Construct<BatteryStageInfo>(s.AsJsonObject)).ToArray();
        Assert.IsType<PodInitializationStageInfo>(stages[0]);
        PodDialTaskStageInfo dial = Assert.IsType<PodDialTaskStageInfo>(stages[1]);
        PodOpenIntervalStageInfo open = Assert.IsType<PodOpenIntervalStageInfo>(stages[2]);
        Assert.Equal(("Dial Here", "Pod Dial Task"), (dial.DisplayName, dial.DisplayStageTypeText));
        Assert.Equal(("Open Here", "Pod Open Interval Task"), (open.DisplayText, open.DisplayStageTypeText));
        Assert.Equal(dial.Serialize().ToString(), dial.Clone().Serialize().ToString());
        Assert.Equal(open.Serialize().ToString(), open.Clone().Serialize().ToString());
        Assert.Equal((20, 2500.0), (dial.Clone().StepRange, open.Clone().ResponseTimeInterval));

        // 3 x 250 ms tones, 2 x 225 ms gaps = 1200 ms, 100 ms each side: widened to 1500, never trimmed.
        Assert.Equal((1500.0, 50.0), (dial.DurationMS, dial.PresentationLevel));
        Assert.Equal(1400, PropertySerializer.Construct<PodOscillatorPulsed>(JsonReader.Parse(J(Pulsed.Replace("DESIRED", "1000"))).AsJsonObject).DurationMS);
        Assert.Equal(1125, ((PodOscillatorPulsed)open.OscillatorPresentation).DurationMS);

        // A roving initial step is drawn once: the dial and both parameters start at the same step.
        dial.InitialStepValue = new RovingStepValue { Min = 0, Max = 10000 };
        Step[] steps = { new Step(), new Step() };
        ((IControlSource)dial).RegisterControlledParameters(steps);
        Assert.Equal((((IDialTaskParameters)dial).InitialStepValue, steps[0].Value), (steps[0].Value, steps[1].Value));
    }

    private class Step : ControlledParameterTemplate
    {
        public int Value => currentStep;
    }
}
