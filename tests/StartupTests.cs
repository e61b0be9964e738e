using System.IO;
using Xunit;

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
        Assert.DoesNotContain("Exception", screen);
    }
}
