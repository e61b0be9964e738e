// Stand-in for the screens of other tasks and their editors: the plain panels every stand-in screen builds on.
using BGC.Parameters;
using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Shows the stage it was handed; Continue advances the battery.</summary>
public abstract class StandInTaskPanel : ModePanel
{
    [SerializeField]
    private Text stageText = null;
    [SerializeField]
    private Button continueButton = null;

    protected void Show(object stage)
    {
        stageText.text = StandInEditorPanel.Describe(stage);
        continueButton.interactable = true;
        continueButton.onClick.RemoveAllListeners();
        continueButton.onClick.AddListener(() =>
        {
            continueButton.interactable = false;
            BatteryManager.AdvanceBatteryStage();
        });
    }
}

/// <summary>A stand-in task screen that BeginTask(stage, scriptContext) starts.</summary>
public abstract class StandInTaskPanel<T> : StandInTaskPanel
{
    public void BeginTask(T stageInfo, GlobalRuntimeContext scriptContext) => Show(stageInfo);
}

/// <summary>Shows what it was handed; Back pops the window.</summary>
public abstract class StandInEditorPanel : ModePanel
{
    [SerializeField]
    private Text contentText = null;
    [SerializeField]
    private Button backButton = null;

    public void Initialize(MenuManager menuManager)
    {
        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(menuManager.PopWindowState);
    }

    protected void Show(object content)
    {
        contentText.text = Describe(content);
    }

    public static string Describe(object content)
    {
        string title = content is BatteryStageInfo stage && !string.IsNullOrEmpty(stage.DisplayText) ? stage.DisplayText + "\n" : "";
        return content is CommonPropertyGroup group ? title + group.Serialize().ToString() : content?.ToString();
    }
}
