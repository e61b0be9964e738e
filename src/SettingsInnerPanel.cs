/*
 * Runs the Settings screen as four pages chosen by tabs, kept in arrays of matching order so that
 * tab i shows page i. shownPage is the state the focus handlers share: FocusAcquired shows that
 * page again, and FocusLost passes the loss of focus to its SubFrame, if it has one. SelectPage
 * does both when the page changes. The Title button's listener reads menuManager, so Initialize
 * must run before that button is pressed.
 */
using BGC.UI.Panels;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Settings screen: its pages as tabs coloured by Theme.Tabs, and a button on to the Title
/// screen. The shown page has focus while the screen has.
/// </summary>
public class SettingsInnerPanel : ModePanel
{
    [SerializeField]
    private Button podCalibrationTab = null;
    [SerializeField]
    private Button soundVerificationTab = null;
    [SerializeField]
    private Button modulesTab = null;
    [SerializeField]
    private Button podStateTab = null;
    [SerializeField]
    private Button titleButton = null;

    [SerializeField]
    private PodCalibrationPanel podCalibrationPanel = null;
    [SerializeField]
    private SoundVerificationPanel soundVerificationPanel = null;
    [SerializeField]
    private ModulesPanel modulesPanel = null;
    [SerializeField]
    private PodStateVisualizer podStateVisualizer = null;

    private MenuManager menuManager;
    private Button[] tabs;
    private GameObject[] pages;
    /// <summary>
    /// This starts at 0, so the first time the screen gains focus it shows the pod calibration
    /// page.
    /// </summary>
    private int shownPage;

    private void Awake()
    {
        tabs = new[] { podCalibrationTab, soundVerificationTab, modulesTab, podStateTab };
        pages = new[] { podCalibrationPanel.gameObject, soundVerificationPanel.gameObject, modulesPanel.gameObject, podStateVisualizer.gameObject };
        for (int i = 0; i < tabs.Length; i++)
        {
            // Copying i into page gives each listener its own index. Capturing the loop variable
            // itself would hand every tab its final value, 4.
            int page = i;
            tabs[i].onClick.AddListener(() => SelectPage(page));
        }
        titleButton.onClick.AddListener(() => menuManager.SetWindowState(MenuManager.WindowState.Title));
    }

    public void Initialize(MenuManager menuManager, DownloadCache downloadCache, StatusPanel statusPanel)
    {
        this.menuManager = menuManager;
        podCalibrationPanel.Initialize(menuManager);
        modulesPanel.Initialize(statusPanel);
    }

    public override void FocusAcquired()
    {
        ShowPage(shownPage);
    }

    public override void FocusLost()
    {
        pages[shownPage].GetComponent<SubFrame>()?.FocusLost();
    }

    private void SelectPage(int page)
    {
        // Clicking the tab that is already shown does nothing, so its page gets no extra loss and
        // regain of focus.
        if (page != shownPage)
        {
            FocusLost();
            ShowPage(page);
        }
    }

    private void ShowPage(int page)
    {
        shownPage = page;
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == page);
            Theme.Tabs.TabButtonState state = i == page ? Theme.Tabs.TabButtonState.Selected : Theme.Tabs.TabButtonState.Enabled;
            // Every tab is recoloured on each call, so the tab selected before drops back to the
            // Enabled colours.
            tabs[i].image.color = Theme.Tabs.GetButtonColor(state);
            tabs[i].GetComponentInChildren<Text>().color = Theme.Tabs.GetButtonTextColor(state);
        }
        pages[page].GetComponent<SubFrame>()?.FocusAcquired();
    }
}
