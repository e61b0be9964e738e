/*
 * Drives the app through its test harness. Each test builds an App, optionally from a JSON config
 * naming an app server, starts it, and then either reads the text screen or sends commands with
 * Do. The screen text lists objects as a name, two spaces, a type and a quoted label, so the
 * assertions match those substrings. Version-check tests start a local server with App.Serve, and
 * an unreachable port stands for being offline. The using blocks dispose each App when its test
 * ends.
 */
using System.IO;
using System.Linq;
using GaborFunctions;
using UnityEngine;
using Xunit;

/// <summary>Start-up, window navigation, tab colours and the click channel.</summary>
public class StartupTests
{
    [Fact]
    public void StartShowsTheSettingsScreenWithItsPages()
    {
        using App app = new App().Start();
        string screen = app.Screen();
        Assert.Contains("podCalibrationTab  Button \"Pod Calibration\"", screen);
        Assert.Contains("soundVerificationTab  Button \"Sound Verification\"", screen);
        Assert.Contains("modulesTab  Button \"Modules\"", screen);
        Assert.Contains("podStateTab  Button \"Pod State\"", screen);
        // An exception text anywhere on the screen would mean start-up failed even if the tabs
        // still drew.
        Assert.DoesNotContain("Exception", screen);
    }

    [Fact]
    public void AcceptedVersionUploadsPendingLogFiles()
    {
        // A random folder keeps uploads from separate runs apart, and the test can expect exactly
        // one file in it.
        string uploads = Path.Combine(Path.GetTempPath(), "app-tests", Path.GetRandomFileName());
        // The server accepts the app's own version, so start-up should upload files and not ask
        // for an update.
        string server = App.Serve(AppServer.Run, "--folder", uploads, "--accepted", Application.version);
        using App app = new App($"{{\"AppServerURL\":\"{server}\"}}");
        string logs = Path.Combine(app.DataPath, "Users", "alice", "Logs");
        Directory.CreateDirectory(logs);
        File.WriteAllText(Path.Combine(logs, "session.json"), "{\"Trial\":1}");

        app.Start();

        // The upload runs asynchronously, so the test polls with WaitFor instead of checking once.
        Assert.True(app.WaitFor(() => Directory.Exists(uploads) && Directory.GetFiles(uploads, "session.json", SearchOption.AllDirectories).Length == 1));
        Assert.DoesNotContain("Please Update", app.Screen());
        // The local log is removed once it has been uploaded.
        Assert.True(app.WaitFor(() => !File.Exists(Path.Combine(logs, "session.json"))));
    }

    [Fact]
    public void RefusedVersionAsksForAnUpdateAndOfflineStaysQuiet()
    {
        // Only 0.0.1 is accepted, a version the test expects to differ from the app's, so the
        // server refuses it.
        string server = App.Serve(AppServer.Run, "--folder", Path.GetTempPath(), "--accepted", "0.0.1");
        using (App app = new App($"{{\"AppServerURL\":\"{server}\"}}"))
        {
            Assert.Contains("Please Update", app.Start().ScreenWith("Please Update"));
        }
        // Nothing listens on port 1, so the check fails quietly and no modal dialog opens.
        using (App app = new App("{\"AppServerURL\":\"http://localhost:1\"}"))
        {
            Assert.DoesNotContain("modalDialog", app.Start().Screen());
        }
    }

    [Fact]
    public void OldCalibrationDataAlertsOnceThenTheVersionCheckFollows()
    {
        string server = App.Serve(AppServer.Run, "--folder", Path.GetTempPath(), "--accepted", "0.0.1");
        using App app = new App($"{{\"AppServerURL\":\"{server}\"}}");
        // A calibration file present before Start triggers the recalibration alert.
        File.WriteAllText(Path.Combine(app.DataPath, "Calibration.json"), "{}");

        string alert = app.Start().ScreenWith("Recalibration");
        Assert.Contains("Recalibration", alert);
        Assert.DoesNotContain("Please Update", alert);

        // Dismissing the alert lets the pending version check show its dialog.
        app.Do("click buttonA");
        Assert.Contains("Please Update", app.ScreenWith("Please Update"));

        Player.Reset();
        // After Player.Reset the app starts again, and only the update dialog appears, so the
        // alert is shown once.
        Assert.DoesNotContain("Recalibration", app.Start().ScreenWith("Please Update"));
    }

    [Fact]
    public void ViewButtonPushesTheCalibrationViewAndBackReturns()
    {
        using App app = new App("{\"AppServerURL\":\"http://localhost:1\"}").Start();
        app.Do("click viewCalibrationButton");
        string view = app.Screen();
        Assert.Contains("PodViewCalibrationScene/backButton", view);
        Assert.DoesNotContain("SettingsMenuScene", view);

        app.Do("click backButton");
        string back = app.Screen();
        Assert.Contains("SettingsMenuScene/podCalibrationTab", back);
        Assert.DoesNotContain("PodViewCalibrationScene", back);
    }

    [Fact]
    public void TabsTakeTheirColoursFromTheirState()
    {
        using App app = new App("{\"AppServerURL\":\"http://localhost:1\"}").Start();
        string before = app.Screen();
        app.Do("click modulesTab");
        string after = app.Screen();
        // Picks the screen line for a tab's button, and so the colour text that follows it.
        string Line(string screen, string tab) => screen.Split('\n').First(l => l.Contains(tab + "  Button"));
        // The newly selected modules tab takes the colour that the pod calibration tab had while
        // it was selected at start.
        Assert.Equal(Line(before, "podCalibrationTab").Split("color=")[1], Line(after, "modulesTab").Split("color=")[1]);
        Assert.NotEqual(Line(before, "modulesTab"), Line(after, "modulesTab"));
    }

    [Fact]
    public void ClickOnAStimulusReachesTheChannelListeners()
    {
        using App app = new App().Start();
        GameObject stimulus = new GameObject("stimulus");
        VisualStimulus target = stimulus.AddComponent<VisualStimulus>();
        VisualStimulus clicked = null;
        // The listener records which stimulus the click channel delivered.
        stimulus.AddComponent<LoggingStimulusClickEvent>().AddListener(s => clicked = s);
        app.Do("click stimulus");
        Assert.Same(target, clicked);
    }
}
