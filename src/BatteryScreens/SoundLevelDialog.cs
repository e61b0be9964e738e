using BGC.Settings;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for full output volume before the next stage. This platform cannot read the device volume,
/// so the "OutputVolumeLow" setting stands for it; the warning is shown once per session.
/// </summary>
public class SoundLevelDialog : ModePanel
{
    [SerializeField] private Text messageText;
    [SerializeField] private Button continueButton;

    private static bool acknowledged;

    public static bool ShouldShow => !acknowledged && BaseSettingsMenu.GetSettingBool("OutputVolumeLow");

    private void Awake()
    {
        continueButton.onClick.AddListener(() =>
        {
            acknowledged = true;
            BatteryManager.AdvanceBatteryStage();
        });
    }

    public void Show()
    {
        messageText.text = "The sound level is too low. Please turn the device volume all the way up, then press Continue.";
    }
}
