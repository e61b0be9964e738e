using BGC.Settings;
using BGC.UI.Panels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start of a session: Begin runs the next battery of the protocol.
/// </summary>
public class TitleScreenUI : ModePanel
{
    [SerializeField] private Text protocolText;
    [SerializeField] private Button beginButton;

    private void Awake()
    {
        beginButton.onClick.AddListener(BeginPressed);
    }

    public void Initialize(MenuManager menuManager)
    {
        ProtocolManager.MenuManager = menuManager;
        protocolText.text = $"Protocol: {BaseSettingsMenu.GetSettingString("Protocol")}";
    }

    private void BeginPressed()
    {
        // Kept on the stack, so an aborted battery returns here
        ProtocolManager.MenuManager.PushCurrentWindowState();
        ProtocolManager.ExecuteNextElement(true);
    }
}
