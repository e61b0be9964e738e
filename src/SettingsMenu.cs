using BGC.Settings;

/// <summary>
/// The app's own settings, read through the BGC settings store.
/// </summary>
public static class SettingsMenu
{
    /// <summary>Whether stimuli are held to the output safety limit (setting "SafetyLimit", on by default).</summary>
    public static bool SatefyLimit => BaseSettingsMenu.GetSettingBool("SafetyLimit");
}
