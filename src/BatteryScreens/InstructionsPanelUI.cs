using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Instructions with Continue, or the lockdown at the end of a session with an optional Quit.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    [SerializeField] private Text titleText;
    [SerializeField] private Text bodyText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button quitButton;

    private void Awake()
    {
        continueButton.onClick.AddListener(ContinuePressed);
        quitButton.onClick.AddListener(Application.Quit);
    }

    /// <summary>
    /// These screens show no status; nothing is kept.
    /// </summary>
    public void Initialize(StatusPanel statusPanel)
    {
    }

    public void ShowInstructions(InstructionsStageInfo instructionsStageInfo, GlobalRuntimeContext scriptContext)
    {
        titleText.text = instructionsStageInfo.Title;
        bodyText.text = instructionsStageInfo.Text;
        continueButton.gameObject.SetActive(true);
        quitButton.gameObject.SetActive(false);
    }

    public void ShowLockdown(string title, string message, bool showQuitButton)
    {
        titleText.text = title;
        bodyText.text = message;
        continueButton.gameObject.SetActive(false);
        quitButton.gameObject.SetActive(showQuitButton);
    }

    private void ContinuePressed()
    {
        continueButton.gameObject.SetActive(false);
        BatteryManager.AdvanceBatteryStage();
    }
}
